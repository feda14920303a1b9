using MilaLio.Utils.Converters;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Csbehere.Utils.Converters
{
    /// <summary>
    /// A time span as hours, minutes and seconds; null stays empty.
    /// </summary>
    public class TimeSpanHMSConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is TimeSpan ts ? TimeSpanHMSConverterLib.ToString(ts) : "";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
