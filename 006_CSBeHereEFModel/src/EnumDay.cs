namespace CSBeHereEFModel
{
    using System;
    
    /// <summary>
    /// Weekdays numbered 1 to 7 from Monday, so zero names no day.
    /// </summary>
    public enum EnumDay : short
    {
        Mo = 1,
        Tu = 2,
        We = 3,
        Th = 4,
        Fr = 5,
        Sa = 6,
        Su = 7
    }
}
