/*
 * Builds a one-day table of people with their pass presences and blocking events such as holidays,
 * then filters it by the people checked in the person tree. Changing CurrentDateTime, directly or
 * through the day commands, runs Refresh. Refresh queries a new database context, computes
 * presences and holidays through PresenceComputer, and replaces PeopleDay. The PeopleDay setter
 * attaches the filter to the collection's default view. Checking or unchecking people only
 * re-filters the existing rows. Edit callbacks on rows run the full Refresh again.
 */
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.Data.Other;
using Csbehere.SpecificControls;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Data;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Z.EntityFramework.Plus;

namespace Csbehere.Modules.DayOverview
{
    sealed class DayOverviewVM : VMBase, IHasContextButtons
    {

        public ICommand RefreshCommand { get; internal set; }
        public ICommand AddDayCommand { get; internal set; }
        public ICommand SubtractDayCommand { get; internal set; }

        #region filtering people
        private ICollectionView _peopleView;

        /// <summary>
        /// PersonTree is created by its property initializer before this body runs, so Refresh can
        /// use it. The _currentDateTime field starts at DateTime.MinValue, which differs from
        /// Today, so the assignment below runs Refresh and creates _peopleView before
        /// CheckedPeopleChanged can call refreshView.
        /// </summary>
        public DayOverviewVM() {
            // set commands
            RefreshCommand = new RelayCommand(() => Refresh());
            // Both day commands go through the CurrentDateTime setter, so each step of one day
            // also reloads the data.
            AddDayCommand = new RelayCommand(() => CurrentDateTime = CurrentDateTime.AddDays(1));
            SubtractDayCommand = new RelayCommand(() => CurrentDateTime = CurrentDateTime.AddDays(-1));

            // subscribe to people filter changes
            CurrentDateTime = DateTime.Today;
            PersonTree.CheckedPeople.CollectionChanged += CheckedPeopleChanged;
        }

        private void Refresh() {
            AppBusyManager.SetBusyState();

            // time interval
            var displayfrom = CurrentDateTime;
            // The interval runs from the chosen date to the same time one day later. Starting from
            // DateTime.Today, which AddDays keeps at midnight, this covers exactly that calendar
            // day.
            var displayto = displayfrom.AddDays(1);
            var day = new Interval(displayfrom, displayto);

            // Each refresh uses a new context, so every reload reads the current database state.
            // Future() defers the people query until the join below enumerates it.
            CsbehereDbContext dbctx = new CsbehereDbContext();

            // people for day computed
            var people = dbctx.persons.Future();

            // presences on given day/days
            var pc = new PresenceComputer(dbctx, displayfrom, displayto);
            // presences is indexed by personid and gives null for people with no presence that
            // day. The query below left-joins holidays and keeps a person only if they have a
            // presence or a holiday entry. It then puts rows with any presence or holiday first,
            // followed by last name and first name.
            var presences = PresenceUtils.FindPresenceAndPauses(pc);

            // computation of holidays (and maybe other blocking events)
            var holidays = PresenceGridUtils.FindHolidayPresence(pc);

            // people for day computed
            PeopleDay = new ObservableCollection<PersonDayVM>(
                (from x in people
                join h in holidays on x.personid equals h.Person.personid into hols
                from h in hols.DefaultIfEmpty()
                where presences[x.personid] != null || h != null
                let pr = presences[x.personid]
                let ph = h?.Presence
                let s = pc.personshifts[x.personid]
                select new PersonDayVM(
                    pr == null ?
                        new ObservableCollection<PersonDayPassPresence>() :
                        new ObservableCollection<PersonDayPassPresence>(pr.Select(i => new PersonDayPassPresence(new Interval(displayfrom, displayto)) {
                            // Each pass presence is wrapped with the same day interval, and adding
                            // or changing one reloads the whole day.
                            PersonPresence = i,
                            PassPresenceAddedOrChanged = new WeakAction(Refresh)
                        })),
                    ph == null ?
                        new ObservableCollection<PersonDayBlockPresence>() :
                        new ObservableCollection<PersonDayBlockPresence>(ph.Select(h2 => new PersonDayBlockPresence(new Interval(displayfrom, displayto)) {
                                PersonPresence = h2,
                                VacationAddedOrChanged = new WeakAction(Refresh)
                        })),
                    x,
                    day)
                {
                    // Row-level callbacks also rerun Refresh, and Shifts come from the
                    // PresenceComputer's per-person shifts for the same interval.
                    PresenceAddedCallback = new WeakAction(Refresh),
                    VacationAddedCallback = new WeakAction(Refresh),
                    Shifts = s
                })
                .OrderByDescending(pd => pd.Presence.Count != 0 || pd.Holidays.Count != 0)
                .ThenBy(pd => pd.Person.lastname)
                .ThenBy(pd => pd.Person.firstname)
                );

            refreshView();
        }

        private void refreshView() {
            _peopleView.Refresh();
        }

        private bool filterPeople(object obj) {
            // A row is visible only if its person is checked, so an empty CheckedPeople list hides
            // every row. The cast assumes the view holds only PersonDayVM items.
            return PersonTree.CheckedPeople.Any(cp => cp.personid == ((PersonDayVM)obj).Person.personid);
        }

        /// <summary>
        /// Changing the checked people re-filters the rows already loaded and does not query the
        /// database.
        /// </summary>
        private void CheckedPeopleChanged(object sender, NotifyCollectionChangedEventArgs e) {
            refreshView();
        }

        private ObservableCollection<PersonDayVM> _peopleDay;
        #endregion

        public PersonGroupByTreeVM PersonTree { get; } = new PersonGroupByTreeVM(
            "DayOverviewWithDutyOnly",
            "DayOverviewPresentOnly",
            "DayOverviewGroupingIndex",
            "DayOverviewPeople"
        );

        #region tabular overview

        public ObservableCollection<PersonDayVM> PeopleDay
        {
            get { return _peopleDay; }
            set
            {
                _peopleDay = value;
                // GetDefaultView returns the view that WPF bindings use for this collection, so
                // the filter set here applies to the bound grid. The filter is set before the
                // change notification, so the grid never shows the unfiltered list.
                _peopleView = CollectionViewSource.GetDefaultView(_peopleDay);
                _peopleView.Filter = filterPeople;
                RaisePropertyChanged();
            }
        }

        private List<TimeSpan> _hours;

        /// <summary>
        /// Built once on first access as 24 hourly marks, 0:00 through 23:00.
        /// </summary>
        public List<TimeSpan> HoursInDay =>
                _hours ?? (_hours = Enumerable.Range(0, 24).Select(e => new TimeSpan(e, 0, 0)).ToList());

        private DateTime _currentDateTime;

        public DateTime CurrentDateTime {
            get => _currentDateTime;
            set {
                // Setting the same date again does not reload. The data is refreshed before
                // listeners are notified.
                if (this._currentDateTime != value) {
                    _currentDateTime = value;
                    Refresh();
                    RaisePropertyChanged();
                }
            }
        }

        #endregion

        public string TabTitle => Properties.Labels.TAB_DAY_View;

        private IEnumerable<ButtonData> _contextButtons;

        /// <summary>
        /// Created once and cached. F5 triggers the refresh button, and the save button stores the
        /// person tree's checkbox state.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons =>
            _contextButtons ?? (_contextButtons = new[] {
                new ButtonData(){
                    Command = RefreshCommand,
                    Label = "Aktualizovat",
                    Drawing = (Drawing) Application.Current.FindResource("DG_Refresh"),
                    Key = Key.F5
                },
                new ButtonData(){
                    Command = PersonTree.SaveCheckboxesCommand,
                    Label = "Uložit filtr",
                    Drawing = (Drawing) Application.Current.FindResource("DG_Save"),
                    HasFeedBack = true,
                }
            });
    }
}
