namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// How a duty is reported for wages.
    /// </summary>
    public enum ReportingType : short
    {
        NotReporting = 0,
        ReportingWithoutCount = 1,
        ReportingWithCountInDays = 2,
        ReportingWithCountInSubstitutingWage = 3,
        ReportingWithFixedWage = 4,
        WORK_ACTIVITY_FULL = 5,
        WORK_ACTIVITY_WORK = 6
    }
}
