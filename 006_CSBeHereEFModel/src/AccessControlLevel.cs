namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// Whether a role opens doors: not at all, by areas or by devices.
    /// </summary>
    public enum AccessControlLevel : short
    {
        ReadOnly = 1,
        Level2 = 2,
        Level3 = 3
    }
}
