/*
 * Builds one presence chart per selected person for a calendar month on the web month-end
 * overview. Both constructors create a month filter tied to the session. The first loads it from
 * the session, and the second fills it from request values instead; each copies the filter's date
 * into SelectedDate. Generate calls Compute, which queries presences, holiday presence and
 * balances for the checked people and adds a PresenceVisualizer per person to Persons. It also
 * stores a link query in UnauthorizedUrlQuery when any of them have unauthorized presences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Shared;
using MilaLio;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils;
using Csbehere.Utils;
using Lantavex.Base;
using static CSBeHereWEB.WebConst;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class MonthOverviewChartModel : MonthOverviewBase
    {
        public PersonGroupByTreeModel FilterModel { get; }

        public string UnauthorizedUrlQuery { get; set; }


        public Dictionary<person, PresenceVisualizer> Persons { get; private set; } = new Dictionary<person, PresenceVisualizer>();


        /// <summary>
        /// Passing get as false skips loading the filter from the session, so a caller can set it
        /// explicitly afterwards.
        /// </summary>
        public MonthOverviewChartModel(HttpSessionStateBase session, bool get = true) : base(session.UserID())
        {
            FilterModel = new PersonGroupByTreeModel(session, FilterDateType.Month);
            FilterModel.EmployedAndPresentOptions = true;
            if (get)
            {
                FilterModel.Get();
            }
            SelectedDate = FilterModel.Date;
        }

        /// <summary>
        /// SelectedDate is assigned again because the chained constructor copied the filter date
        /// before Set changed it.
        /// </summary>
        public MonthOverviewChartModel(HttpSessionStateBase session, string selectDate, bool? onlyEmployed, bool? onlyPresent, int treeVariant, params int[] persons) : this(session, false)
        {
            FilterModel.Set(selectDate, treeVariant, onlyEmployed, onlyPresent, null, null, persons);
            SelectedDate = FilterModel.Date;
        }

        /// <summary>
        /// Left empty because Compute takes the selection from FilterModel.CheckBoxTree, not from
        /// the base class.
        /// </summary>
        protected override void InitCheckedPeople(IEnumerable<person> persons)
        {
        }

        protected override ICollection<person> GetCheckedPeople()
        {
            return new List<person>();
        }

        public void Generate()
        {
            Compute();
        }

        protected override void Compute()
        {
            DefaultingDictionary<int, List<PersonPresence>> presences;
            List<PersonAndPersence> extraDays;
            List<person> people;
            Dictionary<int, List<string>> balances;
            using (var db = new CsbehereDbContext())
            {
                // The range runs from the first day of the selected month up to the first day of
                // the next month. For example, the 15th of a month gives the 1st of that month
                // through the 1st of the following one.
                var computer = new PresenceComputer(db, SelectedDate.StartOfMonth(), SelectedDate.StartOfMonth().AddMonths(1), FilterModel.CheckBoxTree.Checked.ToArray(), true);
                presences = computer.FindPresenceAndPauses();
                extraDays = computer.FindHolidayPresence();
                balances = computer.ComputeBalances();
                // All queries run inside the using block, so the results are materialised before
                // the context is disposed.
                people = db.persons.Where(x => FilterModel.CheckBoxTree.Checked.Contains(x.personid)).ToList();
                var unauthorizedPersons = computer.GetNotAuthPersons();
                if (unauthorizedPersons.Any())
                {
                    // Produces "?date=yyyy-MM&pid=4&pid=9&back=..." for unauthorized persons 4 and
                    // 9, with one pid pair per person.
                    UnauthorizedUrlQuery = "?date=" + SelectedDate.ToString("yyyy-MM") + "&" + string.Join("&", unauthorizedPersons.Select(p => string.Format("pid={0}", p.personid))) + "&back=" + WebConst.MonthEnd.MonthOverview;
                }
            }

            foreach (int personid in FilterModel.CheckBoxTree.Checked)
            {
                // When a person has no balance entry, balance stays null and is passed to the
                // visualizer as null.
                balances.TryGetValue(personid, out List<string> balance);
                var visualizer = new PresenceVisualizer(presences[personid], extraDays.Where(x => x.Person.personid == personid).ToList(), balance, SelectedDate.StartOfMonth(), SelectedDate.EndOfMonth(), SelectedDate.StartOfMonth(), SelectedDate.StartOfMonth().AddMonths(1), personid, false);
                // First requires each checked id to exist in the loaded people, and Add requires
                // each person to appear only once.
                Persons.Add(people.First(x => x.personid == personid), visualizer);
            }
        }
    }
}
