/*
 * Builds the data of a month table. The constructor restores the logged person's saved choices
 * (the checked people, the grouping index and two filter checkboxes) and hands the stored people
 * to the subclass. Compute then fills Persons with every person's statistics for SelectedMonth and
 * wraps them in a view filtered by the subclass's checked people. It also decides which activity
 * columns exist and their order, and gives the middle columns their index. The subclass owns the
 * checked set and the column controls, and Persons and the view are set by Compute.
 */
using CSBeHereEFModel;
using CSBeHereEFPlus;
using Csbehere.Utils;
using Lantavex.Base;
using MilaLio.CommonControls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace MilaLio.Modules
{
    /// <summary>
    /// The month's table: per duty the time, the days and the dates of each reported activity.
    /// </summary>
    public abstract class MonthTableBase : VMBase
    {
        protected ICollectionView _peopleView;

        protected DateTime selectedMonth = DateTime.Today.StartOfMonth();
        public DateTime SelectedMonth
        {
            get { return selectedMonth; }
            set { SetProperty(ref selectedMonth, value); }
        }

        public IEnumerable<personstat> Persons { get; protected set; }

        public bool OnlyWithDuty { get; set; }
        public bool OnlyPresentPersons { get; set; }
        public int PersonGroupingIndex { get; set; }

        protected int? LoggedPersonId { get; }

        /// <summary>
        /// InitCheckedPeople is abstract and runs from this base constructor, before any derived
        /// constructor body, so an override must not use anything that body sets.
        /// </summary>
        protected MonthTableBase(int? loggedPersonId)
        {
            LoggedPersonId = loggedPersonId;
            using (var ctx = new CsbehereDbContext())
            {
                var personsS = ctx.PersonSettingsPersonList(LoggedPersonId, "MonthTablePeople").Future_Empty();
                var groupingIndexS = ctx.PreparePersonInt(LoggedPersonId, "MonthTableGroupingIndex");
                var checkboxesS = ctx.PreparePersonCheckboxes(LoggedPersonId, "MonthTableWithDutyOnly", "MonthTablePresentOnly");

                // A setting never saved reads as null and falls back to false, and the grouping
                // index falls back to 0.
                OnlyWithDuty = checkboxesS["MonthTableWithDutyOnly"] ?? false;
                OnlyPresentPersons = checkboxesS["MonthTablePresentOnly"] ?? false;
                PersonGroupingIndex = groupingIndexS.Value() ?? 0;
                InitCheckedPeople(personsS.Value());
            }
        }

        protected abstract void InitCheckedPeople(IEnumerable<person> persons);
        protected abstract ICollection<person> GetCheckedPeople();

        protected abstract void SetDynamicColumns(IEnumerable<ColumnDefLib> columns);
        protected abstract IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act);
        protected abstract ColumnDefLib CreateActivityTemplate_End(activity act);

        protected void Compute()
        {
            // The last day of the month, provided SelectedMonth holds its first day: the 1st of a
            // 30-day month gives the 30th.
            var enddate = SelectedMonth.AddMonths(1).AddDays(-1);
            using (var ctx = new CsbehereDbContext())
            {
                // Sorted by last name, then first name, and made a list so the view and the
                // activity lookup below enumerate the same computed rows.
                Persons = Utils.PresenceUtils.computepersonstats(ctx, SelectedMonth, enddate)
                    .OrderBy(ps => Tuple.Create(ps.person.lastname, ps.person.firstname)).ToList();
                _peopleView = CreatePeopleView(Persons);

                // an activity gets its columns when it is always reported or when somebody has time of it this month
                var usedactivities = new HashSet<int>(Persons.SelectMany(p => p.activitysums.AsEnumerable()).Where(g => g.Value != null).Select(g => g.Key));
                // Only activities reported individually qualify. AsEnumerable makes both checks
                // run in memory over all activities, already sorted by name, and that order fixes
                // the column order.
                var displayableactivities = ctx.activities.OrderBy(a => a.name).AsEnumerable()
                    .Where(a => a.presencemode.ReportIndividually() && (a.presencemode.IsAlways() || usedactivities.Contains(a.activityid))).ToList();

                var midcolumns = displayableactivities.SelectMany(a => CreateActivityTemplates_Mid(a)).ToList();
                for (int i = 0; i < midcolumns.Count; ++i)
                {
                    // Columns 0 to 2 are fixed, so the first middle column gets 3, and with five
                    // middle columns the last gets 7; end columns get no index here.
                    midcolumns[i].index = i + 3; // after the fixed columns
                }
                // Each shown activity adds one end column after all the middle ones, in the same
                // name order.
                SetDynamicColumns(midcolumns.Concat(displayableactivities.Select(a => CreateActivityTemplate_End(a))).ToList());
            }

            RaisePropertyChanged(nameof(Persons));
        }

        /// <summary>
        /// The WPF view sits in a method of its own, so Compute runs where WPF is missing.
        /// </summary>
        protected virtual ICollectionView CreatePeopleView(IEnumerable<personstat> persons)
        {
            // The filter calls GetCheckedPeople for each row it tests, so a change to the checked
            // set shows only once the view is refreshed; every item must be a personstat for the
            // cast.
            var view = CollectionViewSource.GetDefaultView(persons);
            view.Filter = obj => GetCheckedPeople().Any(cp => cp.personid == ((personstat)obj).person.personid);
            return view;
        }
    }
}
