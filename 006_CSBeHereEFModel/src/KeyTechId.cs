namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// What the bytes of a person key are.
    /// </summary>
    public enum KeyTechId : short
    {
        wiegand26 = 1,
        descriptor = 2,
        visfullem = 3,
        visflipfullem = 4,
        mifareuid = 5
    }
}
