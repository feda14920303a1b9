namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// Answer of the canaccess_* functions.
    /// </summary>
    public enum CanAccessResult : short
    {
        AccessDenied = 0,
        AccessGranted = 1,
        SignalOnly = 2
    }
}
