namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// How an imported chip code is written: a MIVEZO number (Full, or FlipFull for EM chips), a Mifare
    /// UID in hex, or an EM descriptor "E" + hex.
    /// </summary>
    public enum ChipImportFormat : int
    {
        Full = 1,
        FlipFull = 2,
        Mifare = 3,
        Descriptor = 4,
        LowerCase = 5
    }
}
