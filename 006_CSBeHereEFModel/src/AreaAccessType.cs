namespace CSBeHereEFModel
{
    using System;
    
    public enum AreaAccessType : short
    {
        AreaNoAccess = 0,
        AreaWeekSchedule = 1,
        AreaAdvSchedule = 2
    }
}
