namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// How an authentication came about: a chip at a reader, a terminal button, an NFC tag, or one of the
    /// software ways.
    /// </summary>
    public enum AuthType : short
    {
        Chip = 1,
        Terminal = 2,
        NFC = 3,
        SW_Card = 10,
        SW_Card_Manual = 11,
        SW_Card_Offline = 12,
        SW_Card_Start_Of_System = 13,
        GuiButtons = 14,
        MobileApp = 15,
        tablet = 16,
        AutoLeave = 20
    }
}
