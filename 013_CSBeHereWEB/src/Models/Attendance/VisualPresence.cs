/*
 * Builds view data for drawing one presence on a 24-hour timeline. Bar turns a start and a length
 * into percentages of a day, plus colour bytes and an opacity. VisualPresence builds a rounded bar
 * and one bar per pause, each pause clipped to the visible window. It adds an unrounded bar when
 * the actual bounds reach past the rounded ones. Duration starts at the rounded length in hours,
 * and each pause's visible length is subtracted from it.
 */
using Lantavex.Base.Collections;
using Lantavex.Base.TimeExtension;
using MilaLio.Base;
using MilaLio.Data;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace CSBeHereWEB.Models.Attendance
{
    public class VisualPresence
    {
        public enum Icon
        {
            None,
            Exclamation,
            OK,
            SW,
        }

        public class Bar
        {
            public string SvgTo { get; }

            public string SvgFrom { get; }

            public string SvgMiddle { get; }

            public string SvgOpacity { get; }

            public string Note { get; } = string.Empty;

            public byte[] ActivityRGB { get; }

            public byte[] AreaRGB { get; }

            public string DecoratedType { get; }

            /// <summary>
            /// Delegates to the full constructor using the rounded interval and the presence's
            /// activity and area colours.
            /// </summary>
            public Bar(PersonPresence presence, DateTime? visualStart, DateTime? visualEnd) : this(presence.Activity?.color, presence.Area?.color, presence.RoundedInterval.From, presence.RoundedInterval.Length, presence.DecoratedType, presence.Note, visualStart, visualEnd)
            {
            }

            public Bar(int? activityColor, int? areaColor, DateTime from, TimeSpan length, string decoratedType, string note, DateTime? visualStart, DateTime? visualEnd)
            {
                DecoratedType = decoratedType;

                // A null activity colour becomes 0, so all four bytes are zero and the opacity
                // comes out as 0.
                ActivityRGB = BitConverter.GetBytes(activityColor ?? 0);

                AreaRGB = areaColor != null ? BitConverter.GetBytes(areaColor.Value) : null;

                // visualStart replaces from before length is recomputed, so the visualEnd length
                // is measured from the overridden start.
                if (visualStart != null)
                {
                    from = visualStart.Value;
                }

                if (visualEnd != null)
                {
                    length = visualEnd.Value - from;
                }

                // Positions are percentages of 1440 minutes. For example, 06:00 gives 360*100/1440
                // = 25, and a 3-hour length gives 540*100/1440 - 25 = 12.5, so SvgTo is a width,
                // not an end point. The end is not wrapped at midnight: 22:00 plus 4 hours gives
                // 108.333 - 91.667 = 16.667.
                var svgfrom = (float)(from.TimeOfDay.TotalMinutes * 100 / (24 * 60));
                var svgto = (float)((from.TimeOfDay + length).TotalMinutes * 100 / (24 * 60) - svgfrom);

                SvgFrom = svgfrom.ToString("0.###", CultureInfo.InvariantCulture);
                SvgTo = svgto.ToString("0.###", CultureInfo.InvariantCulture);
                // The centre is the start plus half the width; with the numbers above, 25 + 12.5/2
                // = 31.25.
                SvgMiddle = (svgfrom + svgto / 2).ToString("0.###", CultureInfo.InvariantCulture);

                Note = string.IsNullOrEmpty(note) ? string.Empty : note;
                // The fourth colour byte is scaled to 0..1; for example, 0xC0 gives 192/255,
                // formatted as 0.753.
                SvgOpacity = (ActivityRGB[3] / 255.0).ToString("0.###", CultureInfo.InvariantCulture);
            }
        }

        public double Duration { get; }

        /// <summary>
        /// Shows the actual start, with the rounded start time in parentheses; Length below pairs
        /// the two lengths the same way.
        /// </summary>
        public string From => $"{Presence.Interval.From:dd. MMMM HH:mm} ({Presence.RoundedInterval.From:HH:mm})";

        public string To { get; set; }

        public Bar Rounded { get; }

        public Bar UnRounded { get; }

        public List<Bar> Pauses { get; } = new List<Bar>();

        public string ActivityName => Presence.Activity?.name;

        public string AreaName { get; }

        public string Length => $"{Presence.Interval.Length:d\\.hh\\:mm\\:ss} ({Presence.RoundedInterval.Length:d\\.hh\\:mm\\:ss})";

        public bool IsAuthorizable => Presence.IsPassPresenceAuthorizable() || (Presence.Vacation != null && Presence.AuthorizationState == AuthState.NotAuthorized);

        public bool CanEditOrDeletePresence { get; }

        public int PersonId { get; }
        public int? Vacationid { get; }

        /// <summary>
        /// Null while the presence is still open.
        /// </summary>
        public DateTime? PresenceEnd => !Presence.IsOpen ? (DateTime?)Presence.Interval.To : null;

        public string Base64Identifier { get; }

        public PersonPresence Presence { get; }

        public VisualPresence(PersonPresence presence, DateTime visualStart, DateTime visualEnd, DateTime visualStartRoundend, DateTime visualEndRounded, string base64Identifier = null)
        {
            Base64Identifier = base64Identifier;
            Presence = presence;

            To = presence.IsOpen ? "---" : $"{presence.Interval.To:dd. MMMM HH:mm} ({presence.RoundedInterval.To:HH:mm})";

            // For a Block with no vacation, PersonId stays 0, CanEditOrDeletePresence stays false
            // and AreaName stays null. For a Block with a vacation, createdby must have a value.
            if (presence.Type == PresenceType.Block)
            {
                if (presence.Vacation != null)
                {
                    PersonId = presence.Vacation.createdby.Value;
                    Vacationid = presence.Vacation.vacationid;
                }
            }
            else
            {
                PersonId = presence.Presence.personid;
                CanEditOrDeletePresence = presence.Presence.basepresence.CanEditOrDelete();
                AreaName = presence.Area?.name;
            }

            // The rounded bar is positioned using the rounded window bounds, not the actual ones.
            Rounded = new Bar(presence, visualStartRoundend, visualEndRounded);
            Duration = presence.RoundedInterval.Length.TotalHours;

            foreach (var i in presence.Pauses)
            {
                // Pauses lying wholly outside the window are skipped, including those that only
                // touch its edges.
                if (i.To <= visualStart || i.From >= visualEnd)
                {
                    continue;
                }

                var x = i.Intersect(new Interval(visualStart, visualEnd));
                // BitConverter.ToInt32 followed by GetBytes in Bar returns these same bytes, so a
                // pause with no activity gets opacity 0xC0/255, which is 0.753.
                var color = i.Activity == null ? BitConverter.ToInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xC0 }, 0) : i.Activity.color;

                Pauses.Add(new Bar(color, presence.Area?.color, x.From, x.Length, string.Empty, null, null, null));
                // Only the visible part of each pause is subtracted; for example, 8 rounded hours
                // minus a 30-minute pause gives 7.5.
                Duration -= x.Length.TotalHours;
            }

            // UnRounded is created only when the actual bounds reach past the rounded ones. If
            // both ends do, it spans the whole window. If only the start does, its end is pulled
            // back 3 minutes; if only the end does, its start is pushed forward 3 minutes.
            // Otherwise it stays null. Colour 0 gives it opacity 0.
            if (visualStart < visualStartRoundend && visualEnd > visualEndRounded)
            {
                UnRounded = new Bar(0, 0, visualStart, visualEnd - visualStart, string.Empty, null, null, null);
            }
            else if (visualStart < visualStartRoundend)
            {
                UnRounded = new Bar(0, 0, visualStart, visualEnd.AddMinutes(-3) - visualStart, string.Empty, null, null, null);
            }
            else if (visualEnd > visualEndRounded)
            {
                UnRounded = new Bar(0, 0, visualStart.AddMinutes(3), visualEnd - visualStart.AddMinutes(3), string.Empty, null, null, null);
            }
        }
    }
}
