namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// The kind of an authentication device.
    /// </summary>
    public enum DeviceTechId : short
    {
        SW = 1,
        WIEGAND_26 = 2,
        Lantavex = 3,
        NFC = 4
    }
}
