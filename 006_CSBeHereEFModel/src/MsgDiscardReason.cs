namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// Why a message was dropped; zero, the default, means accepted.
    /// </summary>
    public enum MsgDiscardReason : short
    {
        Accepted = 0,
        CantParse = 1,
        DigestFailed = 2
    }
}
