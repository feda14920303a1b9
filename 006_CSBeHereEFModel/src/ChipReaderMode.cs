namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// Zero is ClassicAllCOMPorts, so a default or unset value of this type selects that mode.
    /// </summary>
    public enum ChipReaderMode : int
    {
        ClassicAllCOMPorts = 0
    }
}
