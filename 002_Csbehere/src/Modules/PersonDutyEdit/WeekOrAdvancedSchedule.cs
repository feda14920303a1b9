using CSBeHereEFModel;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Csbehere.Modules
{
    /// <summary>
    /// A choice of a week schedule, an advanced schedule or neither (both null).
    /// </summary>
    public class WeekOrAdvancedSchedule
    {
        public weekschedule week { get; set; }
        public advancedschedule advanced { get; set; }

        public string name => week?.name ?? advanced?.name ?? "";

        public override bool Equals(object obj) => obj is WeekOrAdvancedSchedule o && o.week == week && o.advanced == advanced;

        public override int GetHashCode() => (week?.GetHashCode() ?? 0) ^ (advanced?.GetHashCode() ?? 0);
    }

    /// <summary>
    /// Binds a WeekOrAdvancedSchedule choice to an item's weekschedule and advancedschedule (in this order).
    /// </summary>
    public class WeekOrAdvancedScheduleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) =>
            new WeekOrAdvancedSchedule { week = values[0] as weekschedule, advanced = values[1] as advancedschedule };

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            value is WeekOrAdvancedSchedule s ? new object[] { s.week, s.advanced } : new object[] { null, null };
    }
}
