/*
 * Turns a duration typed as hours and minutes, or as bare minutes, into a signed int of minutes
 * returned as object.
 */
using System.Globalization;

namespace MilaLio.Utils.Converters
{
    public static class MinutesHMConverterLib
    {
        /// <summary>
        /// Reads "h:mm" (also "-h:mm") or whole minutes as an int of minutes, so "7:30" gives 450;
        /// an empty or unreadable text gives null.
        /// </summary>
        public static object ToNumber(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            text = text.Trim();
            var negative = text.StartsWith("-");
            // The sign is taken off before splitting, so it covers the whole value: "-1:30" gives
            // -(60+30) = -90, not -60+30.
            if (negative)
                text = text.Substring(1).Trim();
            var parts = text.Split(':');
            int minutes;
            // NumberStyles.None takes digits only, so "+5" or "1:-5" gives null, as do three parts
            // such as "1:2:3" and minutes of 60 or more.
            if (parts.Length == 1 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out minutes))
            {
            }
            else if (parts.Length == 2 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var h)
                     && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var m) && m < 60)
            {
                minutes = h * 60 + m;
            }
            else
            {
                return null;
            }
            return negative ? -minutes : minutes;
        }
    }
}
