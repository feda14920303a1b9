using System;

namespace MilaLio.Utils.Converters
{
    public static class TimeSpanHMSConverterLib
    {
        /// <summary>
        /// Hours are not wrapped into days, so 26 h 5 min gives "26:05:00" and -90 min gives "-1:30:00".
        /// </summary>
        public static string ToString(TimeSpan ts)
        {
            var abs = ts.Duration();
            return (ts < TimeSpan.Zero ? "-" : "") + ((long)abs.TotalHours).ToString() + ":" + abs.Minutes.ToString("00") + ":" + abs.Seconds.ToString("00");
        }
    }
}
