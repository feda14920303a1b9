namespace CSBeHereEFModel
{
    using System;
    
    public enum ActivityXFormCondition : short
    {
        Any = 0,
        OverMidnight = 1,
        Schedule = 2,
        Holidays = 3,
        UnknownWeekSchedule = 4
    }
}
