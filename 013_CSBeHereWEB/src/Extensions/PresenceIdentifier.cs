/*
 * Turns a person's presence into a Base64 token and later resolves the token back to a freshly
 * computed presence, next to small string, collection and date helpers. ToBase64Identifier stores
 * the search window, the presence's position in the list and a few identifying values as JSON.
 * AssignPresence recomputes presences for that window and user, and returns the one at the stored
 * position only if those values still match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Data;
using MilaLio.Utils;
using Newtonsoft.Json;

namespace CSBeHereWEB.Extensions
{
    public class PresenceIdentifier
    {

        /// <summary>
        /// Snapshot of a presence; the private JsonConstructor lets Json.NET fill the get-only
        /// properties by matching parameter names.
        /// </summary>
        [Serializable()]
        public class PIData
        {

            public DateTime SearchStart { get; }
            public DateTime SearchEnd { get; }
            public int Index { get; }
            public DateTime PresenceStart { get; }
            public bool IsOpen { get; }
            public int? ActivityId { get; }
            public int? AreaId { get; }


            public PIData(PersonPresence presnece, int index, DateTime searchStart, DateTime searchEnd)
            {
                this.SearchStart = searchStart;
                this.SearchEnd = searchEnd;
                this.Index = index;
                this.PresenceStart = presnece.Interval.From;
                this.IsOpen = presnece.IsOpen;
                this.ActivityId = presnece.Activity?.activityid;
                this.AreaId = presnece.Area?.areaid;
            }

            [JsonConstructor]
            private PIData(DateTime searchStart, DateTime searchEnd, int index, DateTime presenceStart, bool isOpen, int? activityId, int? areaId)
            {
                this.SearchStart = searchStart;
                this.SearchEnd = searchEnd;
                this.Index = index;
                this.PresenceStart = presenceStart;
                this.IsOpen = isOpen;
                this.ActivityId = activityId;
                this.AreaId = areaId;
            }
        }


        public static string ToBase64Identifier(PersonPresence presnece, int index, DateTime searchStart, DateTime searchEnd)
        {
            string json = JsonConvert.SerializeObject(new PIData(presnece, index, searchStart, searchEnd));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        }

        public static PersonPresence AssignPresence(string base64String, CsbehereDbContext dbc, int userId)
        {
            byte[] ResultBytes = Convert.FromBase64String(base64String);
            PIData data = JsonConvert.DeserializeObject<PIData>(Encoding.UTF8.GetString(ResultBytes));
            if (data != null)
            {
                PresenceComputer presenceComputer = new PresenceComputer(dbc, data.SearchStart, data.SearchEnd, new int[] { userId }, true);
                // Presences are recomputed for this one user, so the stored index points into this
                // user's list for the same window.
                var presences = PresenceUtils.FindPresenceAndPauses(presenceComputer)[userId];
                if (presences != null && presences.Count > data.Index)
                {
                    var presence = presences[data.Index];
                    // The index alone is not relied on: if presences changed since the token was
                    // made, the entry there must still match open state, start, activity and area,
                    // or null is returned.
                    if (data.IsOpen == presence.IsOpen
                        && data.PresenceStart == presence.Interval.From
                        && data.ActivityId == presence.Activity?.activityid
                        && data.AreaId == presence.Area?.areaid)
                    {
                        return presence;
                    }
                }
            }
            return null;
        }
    }


    public static class StringExtension
    {
        public static DateTime? ToDateTime(this string value)
        {
            return ToDateTime(value, "dd.MM.yyyy HH:mm");
        }

        public static DateTime? ToDateTime(this string value, string format)
        {
            // The exact format is tried first with the current culture, then the general
            // culture-dependent parse; null means both failed.
            if (DateTime.TryParseExact(value, format, null, System.Globalization.DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            else if (DateTime.TryParse(value, out result))
            {
                return result;
            }
            return null;

        }
    }

    public static class ICollectionExtension
    {
        public static List<T> TakePage<T>(this ICollection<T> source, int take, int page)
        {
            // A take of -1 turns paging off and returns everything; otherwise page is zero-based,
            // so take 10 with page 2 returns items 20 to 29.
            if (take == -1)
            {
                return source.ToList();
            }
            else
            {
                return source.ToList().Skip(page * take).Take(take).ToList();
            }
        }
    }

    public static class DateTimeExtension
    {
        public static DateTime StartOfDay(this DateTime theDate)
        {
            return theDate.Date;
        }

        public static DateTime EndOfDay(this DateTime theDate)
        {
            // Gives the last tick before the next midnight, 23:59:59.9999999 on the same day.
            return theDate.Date.AddDays(1).AddTicks(-1);
        }

        public static bool IsMonthBefore(this DateTime value, DateTime border)
        {
            return value.Year < border.Year || (value.Year == border.Year && value.Month < border.Month);
        }

        public static string ToHoursAndMinutes(this TimeSpan value)
        {
            // Hours come from truncated TotalHours and minutes from the Minutes component, both
            // made absolute with the sign written once, so -90 minutes gives "- 1 h 30 min".
            return $"{(value.Ticks < 0 ? "- " : "")}{Math.Abs((int)value.TotalHours)} h {Math.Abs(value.Minutes)} min";
        }

    }
}
