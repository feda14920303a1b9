namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// Short-backed access codes numbered 0 to 2 like DeviceAccessType, zero meaning no access.
    /// </summary>
    public enum NoAreaAccessType : short
    {
        NoAccess = 0,
        NoAreaWeekSchedule = 1,
        NoAreaAdvSchedule = 2
    }
}
