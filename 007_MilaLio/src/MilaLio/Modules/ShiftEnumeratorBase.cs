/*
 * Lists the shifts of a chosen person or week schedule over a display range, for binding. The
 * constructor loads the selectable people and schedules once. PersonResults and ScheduleResults
 * are each computed on first read and cached, and refreshFilter drops both caches and raises
 * change notifications so bound views read fresh lists. Changing a selection or the range does not
 * clear the caches by itself, so refreshFilter has to be called afterwards. Both queries end one
 * day after _displayTo and map their rows through Shift, which turns nullable database times into
 * a PersonShift.
 */
using CSBeHereEFModel;
using Lantavex.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLio.Modules
{
    /// <summary>
    /// One shift: when it may start and end, and its hours.
    /// </summary>
    public class PersonShift
    {
        public string Name { get; set; }
        /// <summary>
        /// MinFrom to MaxFrom is the window in which the shift may start, and MinTo to MaxTo the
        /// window in which it may end.
        /// </summary>
        public DateTime MinFrom { get; set; }
        public DateTime MaxFrom { get; set; }
        public DateTime MinTo { get; set; }
        public DateTime MaxTo { get; set; }
        /// <summary>
        /// Zero when the source row has no hours.
        /// </summary>
        public decimal Hours { get; set; }
    }

    /// <summary>
    /// Lists the shifts from the display start to its end (both days included) of a person (under
    /// each of his duties), of a week schedule and of an advanced schedule.
    /// </summary>
    public abstract class ShiftEnumeratorBase : VMBase
    {
        public IEnumerable<person> People { get; }
        public weekschedule[] WeekSchedules { get; }
        public advancedschedule[] AdvancedSchedules { get; }

        private person _selectedPerson;
        protected weekschedule _selectedWeekschedule;
        protected advancedschedule _selectedAdvancedSchedule;
        /// <summary>
        /// The range defaults to the current month, and the queries use only the date part of both
        /// ends.
        /// </summary>
        protected DateTime _displayFrom = DateTime.Today.StartOfMonth();
        protected DateTime _displayTo = DateTime.Today.EndOfMonth();

        public person SelectedPerson { get => _selectedPerson; set => SetProperty(ref _selectedPerson, value); }
        public weekschedule SelectedWeekSchedule { get => _selectedWeekschedule; set => SetProperty(ref _selectedWeekschedule, value); }
        public advancedschedule SelectedAdvancedSchedule { get => _selectedAdvancedSchedule; set => SetProperty(ref _selectedAdvancedSchedule, value); }
        public DateTime ReferenceDate { get; set; } = DateTime.Today;

        private List<PersonShift> _personResults, _scheduleResults;

        /// <summary>
        /// The result is cached even when empty, so a null selection keeps returning its empty list
        /// until refreshFilter clears it.
        /// </summary>
        public List<PersonShift> PersonResults => _personResults ??= ComputePersonResults();
        public List<PersonShift> ScheduleResults => _scheduleResults ??= ComputeScheduleResults();
        /// <summary>
        /// The model holds no shifts of advanced schedules (a duty following one has no shifts).
        /// </summary>
        public List<PersonShift> AdvancedScheduleResults => new List<PersonShift>();

        /// <summary>
        /// The lists are read once here, so rows added to the database later appear only in a new
        /// instance.
        /// </summary>
        protected ShiftEnumeratorBase()
        {
            using (var ctx = new CsbehereDbContext())
            {
                People = ctx.persons.OrderBy(p => p.lastname).ThenBy(p => p.firstname).ToList();
                WeekSchedules = ctx.weekschedules.OrderBy(w => w.name).ToArray();
                AdvancedSchedules = ctx.advancedschedules.OrderBy(a => a.name).ToArray();
            }
        }

        /// <summary>
        /// Lists the shifts again for the current choices.
        /// </summary>
        protected void refreshFilter()
        {
            // The caches are cleared before the notifications, so a binding that reads back at
            // once triggers a new computation.
            _personResults = null;
            _scheduleResults = null;
            RaisePropertyChanged(nameof(PersonResults));
            RaisePropertyChanged(nameof(ScheduleResults));
            // This property is notified too, though it always yields a new empty list.
            RaisePropertyChanged(nameof(AdvancedScheduleResults));
        }

        private List<PersonShift> ComputePersonResults()
        {
            if (SelectedPerson == null)
                return new List<PersonShift>();
            var personid = SelectedPerson.personid;
            // The end is midnight one day past the last shown day. A range ending on the 31st
            // gives the 1st of the next month at 00:00, so the whole last day is covered.
            var end = _displayTo.Date.AddDays(1);
            using (var ctx = new CsbehereDbContext())
            {
                // The join to the duties only supplies the duty name shown with each shift. The
                // person filter and the ordering run in the database, and the mapping through
                // Shift starts after ToList.
                return (from s in ctx.computepersonshifts(_displayFrom.Date, end)
                        join pd in ctx.personduties on s.persondutyid equals pd.persondutyid
                        where s.personid == personid
                        orderby s.mindatetimefrom
                        select new { s, pd.name }).ToList()
                    .Select(x => Shift(x.name, x.s.mindatetimefrom, x.s.maxdatetimefrom, x.s.mindatetimeto, x.s.maxdatetimeto, x.s.hours)).ToList();
            }
        }

        private List<PersonShift> ComputeScheduleResults()
        {
            if (SelectedWeekSchedule == null)
                return new List<PersonShift>();
            var weekscheduleid = SelectedWeekSchedule.weekscheduleid;
            var name = SelectedWeekSchedule.name;
            var end = _displayTo.Date.AddDays(1);
            using (var ctx = new CsbehereDbContext())
            {
                // Every shift takes the schedule's name, read once before the query.
                return ctx.computeshiftinstances(_displayFrom.Date, end).Where(s => s.weekscheduleid == weekscheduleid).OrderBy(s => s.mindatetimefrom).ToList()
                    .Select(s => Shift(name, s.mindatetimefrom, s.maxdatetimefrom, s.mindatetimeto, s.maxdatetimeto, s.hours)).ToList();
            }
        }

        /// <summary>
        /// Value throws InvalidOperationException when any of the four times is null, while a null
        /// hours becomes 0.
        /// </summary>
        private static PersonShift Shift(string name, DateTime? minfrom, DateTime? maxfrom, DateTime? minto, DateTime? maxto, decimal? hours) => new PersonShift
        {
            Name = name,
            MinFrom = minfrom.Value,
            MaxFrom = maxfrom.Value,
            MinTo = minto.Value,
            MaxTo = maxto.Value,
            Hours = hours ?? 0
        };
    }
}
