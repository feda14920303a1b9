/*
 * Backs the web shift enumeration page, which shows shift results in one of three views: by
 * person, by week schedule, or by advanced schedule (shift plan). The main constructor creates a
 * date range filter with its filter button and people picker hidden, and preselects the first item
 * of each base list. When get is true, it also loads the filter from the session into the display
 * range. The request constructor picks the view from the first id given, applies a date string if
 * present, and replaces a preselection only when an id matches. Title and TableData switch on
 * ActiveView; the options and query properties turn the current selections into dropdown items and
 * link queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Shared;
using MilaLio;
using MilaLio.Modules;
using static CSBeHereWEB.WebConst;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class ShiftEnumeratorModel : ShiftEnumeratorBase
    {
        /// <summary>
        /// People are sorted by last name and shown as "First Last (nick)". The current
        /// SelectedPerson is marked as selected.
        /// </summary>
        public List<SelectListItem> PeopleOptions =>
            People.OrderBy(x => x.lastname).Select(x => new SelectListItem
            {
                Text = x.firstnamelastname + " (" + x.nick + ")",
                Value = x.personid.ToString(),
                Selected = x.personid == SelectedPerson?.personid
            }).ToList();

        public List<SelectListItem> WeekSchedulesOptions =>
            WeekSchedules.Select(x => new SelectListItem
            {
                Text = x.name,
                Value = x.weekscheduleid.ToString(),
                Selected = x.weekscheduleid == SelectedWeekSchedule?.weekscheduleid
            }).ToList();

        public List<SelectListItem> AdvancedSchedulesOptions =>
            AdvancedSchedules.Select(x => new SelectListItem
            {
                Text = x.name,
                Value = x.advancedscheduleid.ToString(),
                Selected = x.advancedscheduleid == SelectedAdvancedSchedule?.advancedscheduleid
            }).ToList();

        /// <summary>
        /// Without a selection, the id falls back to 0, for example "?person=0".
        /// </summary>
        public string PeopleQuery => $"?person={SelectedPerson?.personid ?? 0}";
        public string WeekSchedulesQuery => $"?schedule={SelectedWeekSchedule?.weekscheduleid ?? 0}";
        /// <summary>
        /// The reference date is written as yyyy-MM-dd next to the advanced schedule id, so both
        /// are sent back in the refd and advanced parameters.
        /// </summary>
        public string AdvancedSchedulesQuery => $"?advanced={SelectedAdvancedSchedule?.advancedscheduleid ?? 0}&refd={ReferenceDate:yyyy-MM-dd}";

        public View ActiveView { get; set; }

        public string Title
        {
            get
            {
                switch (ActiveView)
                {
                    case View.People:
                        return generally.People;
                    case View.Schedules:
                        return generally.Schedules;
                    case View.ShiftPlans:
                        return generally.ShiftPlans;
                    // Reached only for values outside the three members of View.
                    default:
                        return null;
                }
            }
        }

        public List<PersonShift> TableData
        {
            get
            {
                switch (ActiveView)
                {
                    case View.People:
                        return PersonResults;
                    case View.Schedules:
                        return ScheduleResults;
                    case View.ShiftPlans:
                        return AdvancedScheduleResults;
                    default:
                        return new List<PersonShift>();
                }
            }
        }

        public PersonGroupByTreeModel FilterModel { get; }

        public ShiftEnumeratorModel(HttpSessionStateBase session, View? activeView, bool get = true)
        {
            // A null view becomes People, the first member of View.
            ActiveView = activeView ?? default;
            FilterModel = new PersonGroupByTreeModel(session,FilterDateType.Range);
            FilterModel.FilterButton = false;
            FilterModel.PeopleSelect = false;
            // Each selection starts at the first entry of its list, or null when the list is
            // empty.
            SelectedPerson = People.FirstOrDefault();
            _selectedWeekschedule = WeekSchedules.FirstOrDefault();
            _selectedAdvancedSchedule = AdvancedSchedules.FirstOrDefault();
            // The request constructor chains with the default get of true, so the session range is
            // loaded first and then overridden by any selectDate.
            if (get)
            {
                FilterModel.Get(true);
                _displayFrom = FilterModel.Date;
                _displayTo = FilterModel.DateTo;
            }
        }

        /// <summary>
        /// The view is the one whose selection is given (person, week schedule, shift plan); a
        /// given date range is stored in the filter.
        /// </summary>
        public ShiftEnumeratorModel(HttpSessionStateBase session, string selectDate, int? person, int? schedule, int? advanced, DateTime? refd)
            : this(session, person != null ? View.People : schedule != null ? View.Schedules : advanced != null ? View.ShiftPlans : (View?)null)
        {
            if (selectDate != null)
            {
                // Only the date is applied; the filter's person selection is left untouched.
                FilterModel.Set(selectDate, null, persons: null);
                _displayFrom = FilterModel.Date;
                _displayTo = FilterModel.DateTo;
            }
            // A null or unknown id leaves the earlier first-entry selection in place.
            SelectedPerson = People.FirstOrDefault(x => x.personid == person) ?? SelectedPerson;
            _selectedWeekschedule = WeekSchedules.FirstOrDefault(x => x.weekscheduleid == schedule) ?? _selectedWeekschedule;
            _selectedAdvancedSchedule = AdvancedSchedules.FirstOrDefault(x => x.advancedscheduleid == advanced) ?? _selectedAdvancedSchedule;
            // A missing refd keeps the ReferenceDate the base class already holds.
            ReferenceDate = refd ?? ReferenceDate;
        }

        public enum View
        {
            People,
            Schedules,
            ShiftPlans
        }
    }
}
