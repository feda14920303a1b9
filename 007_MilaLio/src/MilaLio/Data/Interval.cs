/*
 * Provides date intervals and helpers built on them: overlap tests and clipping, removing a span
 * from an interval, totalling holiday and presence time within a month, and a list of named ranges
 * around a given day. TotalTimeRounder sums lengths of intersections with the month interval, so
 * it relies on Length reading zero for the reversed results that Intersect gives when nothing
 * overlaps.
 */
using Lantavex.Base;
using CSBeHereEFModel;
using MilaLio.Utils;
using Csbehere.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLio.Data
{
    /// <summary>
    /// Both totals and the text are computed once in the constructor and do not follow later
    /// changes to the lists.
    /// </summary>
    public class TotalTimeRounder
    {

        Interval Month { get; }
        List<PersonPresence> PersonHolidays { get; }

        List<PersonPresence> PersonPresence { get; }
        public TimeSpan TotalIncluded { get; }
        public TimeSpan TotalIncludedPlusRegistered { get; }

        public string Total { get; }

        public TotalTimeRounder(
        Interval month,
        List<PersonPresence> personHolidays,
        List<PersonPresence> personPresence
        )
        {
            Month = month;
            // Null lists become empty so the sums below give zero.
            PersonHolidays = personHolidays ?? new List<PersonPresence>();
            PersonPresence = personPresence ?? new List<PersonPresence>();

            // A holiday counts only when it has an activity whose presence mode is to be included,
            // and only its overlap with the month; one ending before the month starts intersects
            // to a reversed interval whose Length is zero.
            TotalIncluded = PersonHolidays.Where(ph => ph.Activity != null && (ph.Activity).presencemode.ToBeIncluded()).Sum(ph => ph.Interval.Intersect(Month).Length)
            + PersonPresence.Sum(pp => pp.GetNetIncludedLengthInInterval(Month));

            TotalIncludedPlusRegistered = PersonHolidays.Where(ph => ph.Activity != null && (ph.Activity).presencemode.ToBeProcessed()).Sum(ph => ph.Interval.Intersect(Month).Length)
            + PersonPresence.Sum(pp => pp.GetNetProcessedLengthInInterval(Month));

            // When both totals agree a single value is shown, otherwise "included / included plus
            // registered".
            if (TotalIncluded == TotalIncludedPlusRegistered)
                Total = Utils.Converters.TimeSpanHMSConverterLib.ToString(TotalIncluded);
            else
                Total = Utils.Converters.TimeSpanHMSConverterLib.ToString(TotalIncluded) + " / " + Utils.Converters.TimeSpanHMSConverterLib.ToString(TotalIncludedPlusRegistered);
        }
    }

    public class Interval : IInterval
    {
        public DateTime From { get; set; }
        public DateTime To { get; set; }

        /// <summary>
        /// A reversed interval has zero length rather than a negative one.
        /// </summary>
        public TimeSpan Length => To > From ? To - From : TimeSpan.Zero;

        public bool IsNegative => To < From;

        public Interval(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }

        public Interval(DateTime date) : this(date, date) { }


        public Interval AddDays(double value) => new Interval(From.AddDays(value), To.AddDays(value));
        /// <summary>
        /// Strict comparisons mean intervals that only touch, one ending exactly when the other
        /// starts, do not intersect.
        /// </summary>
        public bool IsIntersecting(Interval other) => From < other.To && other.From < To;
        public bool IsIntersecting(DateTime from, DateTime to) => From < to && from < To;
        /// <summary>
        /// Takes the later start and the earlier end; without overlap the result is reversed
        /// (IsNegative), which Length treats as zero.
        /// </summary>
        public Interval Intersect(Interval other) => new Interval(From > other.From ? From : other.From, To < other.To ? To : other.To);
        /// <summary>
        /// Clips to the bounds; an interval wholly before from collapses to the point from, and one
        /// wholly after to collapses to to, e.g. 2–4 clipped to 5–9 gives 5–5.
        /// </summary>
        public Interval Intersect(DateTime from, DateTime to)
        {
            if (From < from && To < from)
                return new Interval(from, from);
            var start = From < from ? from : From;

            if (To > to && From > to)
                return new Interval(to, to);
            var end = To > to ? to : To;

            return new Interval(start, end);
        }
    }

    public class PositiveInterval : Interval
    {
        public PositiveInterval(DateTime from, DateTime to) : base(from, to)
        {
            // Only construction is checked, and an empty interval with equal ends is allowed.
            if (to < from)
                throw new ArgumentException();
        }


        /// <summary>
        /// Takes from, to and returns a set of no more than 2 intervals which cover the complement in this interval
        /// </summary>
        public IEnumerable<PositiveInterval> Except(DateTime from, DateTime to)
        {
            if (to < from) throw new ArgumentException();

            // No overlap, including ends that merely touch, leaves this interval whole.
            if (from >= To || to <= From)
            {
                yield return this;
            }
            else
            {
                // Parts before and after the removed span remain, e.g. 8–17 except 12–13 gives
                // 8–12 and 13–17, while removing 6–20 yields nothing.
                if (from > From) yield return new PositiveInterval(From, from);
                if (to < To) yield return new PositiveInterval(to, To);
            }
        }
    }

    /// <summary>
    /// Objekt pro popis a naplnění časového intervalu výpočtů.
    /// </summary>
    public class IntervalAndCaption
    {
        /// <summary>
        /// Both bounds stay null for the whole-period choice built by QuickSelection.
        /// </summary>
        public DateTime? From { get; set; }

        public DateTime? To { get; set; }

        public string Caption { get; set; }

        public IntervalAndCaption(string caption, DateTime? from, DateTime? to)
        {
            Caption = caption;
            From = from;
            To = to;
        }

        /// <summary>
        /// Rychlý výběr časového intervalu podle parametrů.
        /// </summary>
        /// <param name="date">Aktuální datum</param>
        /// <param name="all">Text volby za celý časový úsek</param>
        public static List<IntervalAndCaption> QuickSelection(DateTime? date = null, string all = null)
        {

            // Only the date part is used. Week choices run Monday to Sunday: for Wednesday the
            // 10th (day 3) this week is the 8th to the 14th; Sunday counts as day 7.
            var today = date ?? DateTime.Today;
            var dayofweek = ((int)today.Date.DayOfWeek + 6) % 7 + 1;
            var q = new List<IntervalAndCaption>();
            // The first entry carries no bounds and uses the supplied caption or the default
            // label.
            q.Add(new IntervalAndCaption(all ?? Labels.Vse, null, null));
            q.Add(new IntervalAndCaption(
                Labels.Dnes,
                today.Date,
                today.Date
                ));

            // Previous week runs from the Monday seven days before this week's Monday to the
            // Sunday just before it; for Wednesday the 10th that is the 1st to the 7th, and next
            // week below is the 15th to the 21st.
            q.Add(new IntervalAndCaption(
                Labels.MinulyTyden,
                today.Date.AddDays(-dayofweek + 1 - 7),
                today.Date.AddDays(-dayofweek)
                ));

            q.Add(new IntervalAndCaption(
                Labels.TentoTyden,
                today.Date.AddDays(-dayofweek + 1),
                today.Date.AddDays(-dayofweek + 7)
                ));

            q.Add(new IntervalAndCaption(
                Labels.DalsiTyden,
                today.Date.AddDays(-dayofweek + 1 + 7),
                today.Date.AddDays(-dayofweek + 14)
                ));

            // Month ends come from the first of the following month minus one day, so month
            // lengths and leap years need no special handling.
            q.Add(new IntervalAndCaption(
                Labels.MinulyMesic,
                new DateTime(today.Year, today.Month, 1).AddMonths(-1),
                new DateTime(today.Year, today.Month, 1).AddDays(-1)
                ));

            q.Add(new IntervalAndCaption(
                Labels.TentoMesic,
                new DateTime(today.Year, today.Month, 1),
                new DateTime(today.Year, today.Month, 1).AddMonths(1).AddDays(-1)
                ));

            q.Add(new IntervalAndCaption(
                Labels.DalsiMesic,
                new DateTime(today.Year, today.Month, 1).AddMonths(1),
                new DateTime(today.Year, today.Month, 1).AddMonths(2).AddDays(-1)
                ));

            // Years run from January 1 to December 31 of the previous and the current year.
            q.Add(new IntervalAndCaption(
                Labels.MinulyRok,
                new DateTime(today.Year - 1, 1, 1),
                new DateTime(today.Year - 1, 12, 31)
                ));

            q.Add(new IntervalAndCaption(
                Labels.Letos,
                new DateTime(today.Year, 1, 1),
                new DateTime(today.Year, 12, 31)
                ));
            return q;
        }
    }
}
