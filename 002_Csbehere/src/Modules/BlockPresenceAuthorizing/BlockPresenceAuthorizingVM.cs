/*
 * Builds a per-person, per-day presence grid from FromDate to ToDate, both inclusive, for people
 * the logged-in person may see. Compute queries the database for the editable person ids, the
 * visible persons, their presence and holidays, then wraps one PersonMonth row per person in a
 * collection view filtered by FilterPeople. CreateDayColumns makes one column template per day,
 * bound to PersonDays[i], so column indexes must match the day order inside PersonMonth. Changing
 * either date reruns both methods. Checking people in the tree or toggling a filter flag only
 * refreshes the view, while a PresenceAuthorizedNotification reruns Compute. The context buttons
 * open the unauthorized-presence document for vacations taken from the filtered rows or from the
 * database.
 */
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Csbehere.BaseModules;
using Csbehere.Data.Other;
using Csbehere.Messages;
using Csbehere.Modules.UnauthorizedPresence;
using Csbehere.SpecificControls;
using Csbehere.Utils;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Data;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Csbehere.Modules.BlockPresenceAuthorizing
{
    class BlockPresenceAuthorizingVM:VMBase, IHasContextButtons
    {
        /// <summary>
        /// Holds the ids of persons whose vacation the logged-in person may edit. Compute refills
        /// it, and FilterPeople and ShowFilteredTable read it.
        /// </summary>
        private List<int> EditablePeople;
        private System.DateTime _fromdate = DateTime.Today;
        public System.DateTime FromDate
        {
            get
            {
                return _fromdate;
            }
            set
            {
                // Nothing checks that FromDate stays before ToDate; if it does not,
                // CreateDayColumns produces no columns.
                if (SetProperty(ref _fromdate, value, nameof(FromDate)))
                {
                    Compute();
                    CreateDayColumns();
                }
            }
        }
        private System.DateTime _todate = DateTime.Today.AddMonths(1);
        public System.DateTime ToDate
        {
            get
            {
                return _todate;
            }
            set
            {
                if (SetProperty(ref _todate, value, nameof(ToDate)))
                {
                    Compute();
                    CreateDayColumns();
                }
            }
        }
        public PersonGroupByTreeVM PersonTree { get; }
        public IEnumerable<Tuple<string, DataTemplate>> DayColumns { get; private set; }
        public ICollectionView PeopleFiltered { get; private set; }
        public BlockPresenceAuthorizingVM()
        {
            // PersonTree must exist before Compute, because the filter that Compute installs reads
            // PersonTree.CheckedPeople.
            CreateDayColumns();
            PersonTree = new PersonGroupByTreeVM(null, null, null, null, CSBeHereEFModel.person.VacationCanBeSeenBy_Expression(App.LoggedPersonId),
                    isCheckable:true,unCheckItemsAfterDrop:false,dividedTree:true);
            PersonTree.CheckedPeople.CollectionChanged += CheckedPeopleChanged;
            Compute();
            // Any authorization notification reloads the whole grid from the database.
            Messenger<PresenceAuthorizedNotification>.Register((_) => Compute());
        }
        private void Compute()
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                EditablePeople = ctx.persons.Where(person.VacationCanBeEditedBy_Expression(App.LoggedPersonId)).Select(p => p.personid).ToList();
                var viewablePeHs = ctx.persons.Where(person.VacationCanBeSeenBy_Expression(App.LoggedPersonId)).ToList();
                // The end is exclusive, so adding one day keeps ToDate in range; for 1 to 31 March
                // the interval runs up to 1 April.
                var pc = new PresenceComputer(ctx, FromDate, ToDate.AddDays(1));
                var h_presence = PresenceGridUtils.FindHolidayPresence(pc);
                //vytvoření tabulky
                var personmonths = viewablePeHs.OrderBy(pd => pd.lastname).ThenBy(pd => pd.firstname)
                    .Select(p => new PersonMonth(p, new Interval(FromDate, ToDate.AddDays(1)), holidays: h_presence.SingleOrDefault(h => h.Person.personid == p.personid)?.Presence ?? Enumerable.Empty<PersonPresence>(), openpresence: Enumerable.Empty<PersonPresence>(),
                    setpersencecommand: null, changepersencecommand: null, refreshpersencecommand: new WeakAction(Compute),
                    personshifts:pc.personshifts[p.personid].ToList()
                    ));
                // A new view replaces the old one on each Compute, so the property change is
                // raised for bindings to pick it up.
                PeopleFiltered = CollectionViewSource.GetDefaultView(personmonths);
                PeopleFiltered.Filter = FilterPeople;
                RaisePropertyChanged(nameof(PeopleFiltered));
            }
        }
        private void CreateDayColumns()
        {
            List<Tuple<string, DataTemplate>> columns = new List<Tuple<string, DataTemplate>>();
            int i = 0;
            System.DateTime d = FromDate;
            // The loop is inclusive of ToDate; for 1 to 3 March it makes three columns with i = 0,
            // 1 and 2, one per PersonDays entry.
            while (d <= ToDate)
            {
                //definice šablony dlaPersonDayVM
                var itemvisualfactory = new FrameworkElementFactory(typeof(MonthOverview.PersonDayVisualHost));
                itemvisualfactory.SetBinding(FrameworkElement.DataContextProperty, new Binding($"{nameof(Data.Other.PersonMonth.PersonDays)}[{i}]"));
                itemvisualfactory.SetValue(FrameworkElement.WidthProperty, 72d);
                itemvisualfactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                columns.Add(new Tuple<string, DataTemplate>(d.ToShortDateString(), new DataTemplate(typeof(PersonDayVM)) { VisualTree = itemvisualfactory }));
                d = d.AddDays(1); i++;
            }
            DayColumns = columns;
            RaisePropertyChanged(nameof(DayColumns));
        }
        private void CheckedPeopleChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Re-runs FilterPeople over the existing rows without querying the database.
            PeopleFiltered.Refresh();
        }
        private bool FilterPeople(object obj)
        {
            PersonMonth pm = (PersonMonth)obj;
            // A row is shown only if the person is checked, and, when each flag is on, the row
            // holds a non-authorized day and the person is editable.
            if (PersonTree.CheckedPeople.Any(cp => cp.personid == pm.Person.personid))
            {
                if ((OnlyRowsWithNonauthorized == false || pm.ContainsNonAuthorized()))
                {
                    if(OnlyAuthorizablePeople == false || EditablePeople.Contains(pm.Person.personid))
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Defaults to true, so at first only rows with non-authorized presence are shown.
        /// </summary>
        private bool onlyRowsWithNonauthorized = true;
        public bool OnlyRowsWithNonauthorized
        {
            get { return onlyRowsWithNonauthorized; }
            set
            {
                if (SetProperty(ref onlyRowsWithNonauthorized, value, nameof(OnlyRowsWithNonauthorized)))
                    PeopleFiltered.Refresh();
            }
        }
        private bool onlyAuthorizablePeople = false;
        public bool OnlyAuthorizablePeople
        {
            get { return onlyAuthorizablePeople; }
            set
            {
                if (SetProperty(ref onlyAuthorizablePeople, value, nameof(OnlyAuthorizablePeople)))
                    PeopleFiltered.Refresh();
            }
        }
        private void ShowFilteredTable()
        {
            // Takes the rows as currently filtered, then keeps only the vacations of editable
            // persons that are not null.
            var filteredperson = PeopleFiltered.Cast<PersonMonth>().ToList();
            var vacs = filteredperson
                .Where(pm => EditablePeople.Contains(pm.Person.personid))
                .SelectMany(pm => pm.PersonHolidays)
                .Select(ph => ph.Vacation).WhereNotNull()
                .Select(ph => ph.vacationid).ToList();
            DocumentManager.FindOrCreateDocument_EDC<UnauthorizedPresenceV, UnauthorizedPresenceVM>(
                () => new UnauthorizedPresenceVM(null, v => vacs.Contains(v.vacationid), null));
        }
        private void ShowCompleteTable()
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                // Ignores the grid, its filters and its dates: it takes every editable person's
                // vacation that has no presauthid and ends today or later.
                var vacs = ctx.persons.Where(person.VacationCanBeEditedBy_Expression(App.LoggedPersonId))
                .SelectMany(p=>p.personduties).SelectMany(pd => pd.vacations)
                .Where(v => !v.presauthid.HasValue && v.dateto>=DateTime.Today)
                .Select(v => v.vacationid).ToList();
                DocumentManager.FindOrCreateDocument_EDC<UnauthorizedPresenceV, UnauthorizedPresenceVM>(
                    () => new UnauthorizedPresenceVM(null, v => vacs.Contains(v.vacationid), null));
            }            
        }
        private IEnumerable<ButtonData> _contextButtons = null;
        /// <summary>
        /// The buttons are built on first access and cached; F5 runs Compute.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons => _contextButtons ?? (_contextButtons = new[]
        {
            new ButtonData{Action = Compute,Label = Properties.Labels.Aktualizovat,
                            Drawing = (Drawing) System.Windows.Application.Current.FindResource("DG_Refresh"), Key = Key.F5},
            new ButtonData{Action = ShowFilteredTable,Label = "Tabulka - filtrované",
                Image = (DrawingImage)System.Windows.Application.Current.FindResource("_369_tableDrawingImage")},
            new ButtonData{Action = ShowCompleteTable,Label = "Tabulka - všechny",
                Image = (DrawingImage)System.Windows.Application.Current.FindResource("_369_tableDrawingImage")}
        });
    }
}
