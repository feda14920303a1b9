/*
 * Drives a month overview of presence for a set of checked people, building a new PresenceGridVM
 * whenever Compute runs. The base class gets the logged-in person id and reaches CheckedPeople
 * through InitCheckedPeople and GetCheckedPeople. The constructor relies on that collection
 * already existing. Context buttons offer refresh, saving the current filter to the logged-in
 * person's settings, and opening the unauthorized-presence document for the same month and people.
 */
using Csbehere.CommonControls;
using Csbehere.SpecificControls;
using CSBeHereEFModel;
using MilaLio.Data;
using MilaLio.Modules;
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Data.Entity;
using System.Linq;

namespace Csbehere.Modules.MonthOverview
{
    internal sealed class MonthOverviewVM : MonthOverviewBase, IHasContextButtons
    {
        private PresenceGridVM _data;

        public SuppressableObservableCollection<person> CheckedPeople { get; private set; }
        public PresenceGridVM Data { get => _data; set { _data = value; OnPropertyChanged(nameof(Data)); } }

        public MonthOverviewVM() : base(App.LoggedPersonId)
        {
            RefreshCommand = new RelayCommand(Compute);
            SaveCheckboxesCommand = new RelayCommand(
                () =>
                {
                    // One context and one SaveChanges call store everything: the three filter
                    // values go into the person's keyed checkboxes and ints, and the checked ids
                    // go into the MonthOverviewPeople setting. Single throws unless exactly one
                    // row matches the logged person, and the command is only enabled while a
                    // logged person id exists.
                    using (var Ctx = new CsbehereDbContext())
                    {
                        //Údaje ze checkboxů
                        person p = Ctx.persons.Single(px => px.personid == App.LoggedPersonId.Value);
                        p.checkboxes["MonthOverviewWithDutyOnly"] = OnlyWithDuty;
                        p.checkboxes["MonthOverviewPresentOnly"] = OnlyPresentPersons;
                        p.ints["MonthOverviewGroupingIndex"] = PersonGroupingIndex;

                        //Lidi
                        var pss = new PersonSettingsSetter(Ctx, App.LoggedPersonId.Value, "MonthOverviewPeople");
                        // The null-conditional maps a null entry to a null id instead of throwing.
                        pss.SetPersons(CheckedPeople.Select(cp => cp?.personid).ToArray());

                        //Zapsat
                        Ctx.SaveChanges();
                    }
                },
                () => App.LoggedPersonId.HasValue
            );
            AuthorizeAllCommand = new RelayCommand(() => DoAuthorizeAll());

            // CheckedPeople must already be set by InitCheckedPeople when this subscription runs,
            // or it throws NullReferenceException; after that, each change to the collection
            // recomputes the grid.
            CheckedPeople.CollectionChanged += (s, e) => Compute();
            Compute();
        }

        protected override void Compute()
        {
            // Marks the app busy, then replaces Data with a grid spanning from the start of
            // SelectedDate's month to the start of the next month, so a date on the 17th gives the
            // 1st of its month up to the 1st of the following month.
            AppBusyManager.SetBusyState();
            Data = new PresenceGridVM(CheckedPeople.Select(p => p.personid).ToArray(),
                new Interval(SelectedDate.StartOfMonth(),
                SelectedDate.StartOfMonth().AddMonths(1)),
                true);
        }

        private void DoAuthorizeAll()
        {
            // Select is deferred, so the view model receives a query over CheckedPeople that
            // reflects the collection's contents when it is enumerated, not when the button was
            // pressed.
            DocumentManager.FindOrCreateDocument_EDC<UnauthorizedPresence.UnauthorizedPresenceV, UnauthorizedPresence.UnauthorizedPresenceVM>(
                             () => new UnauthorizedPresence.UnauthorizedPresenceVM(
                                                        SelectedDate.StartOfMonth(),
                                                        SelectedDate.StartOfMonth().AddMonths(1),
                                                        CheckedPeople.Select(p => p.personid)));
        }


        protected override void InitCheckedPeople(IEnumerable<person> persons) => CheckedPeople = new SuppressableObservableCollection<person>(persons);

        protected override ICollection<person> GetCheckedPeople() => CheckedPeople;

        /// <summary>
        /// The buttons are built on first access and cached, so later reads return the same array
        /// and the FindResource lookups run only once.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons => _contextButtons ?? (_contextButtons =
                   new ButtonData[]
                   {
                       new ButtonData()
                       {
                           Command = RefreshCommand,
                           Label=Labels.Aktualizovat,
                           Drawing=(System.Windows.Media.Drawing)System.Windows.Application.Current.FindResource("DG_Refresh"),
                           Key=Key.F5
                       },
                       new ButtonData()
                       {
                           Command = SaveCheckboxesCommand,
                           Label=Labels.UlozitFiltr,
                           Drawing=(System.Windows.Media.Drawing)System.Windows.Application.Current.FindResource("DG_Save"),
                           HasFeedBack = true
                       },
                       new ButtonData()
                       {
                           Command = AuthorizeAllCommand,
                           Label = Labels.NeautorizovanePrezence,
                           Drawing=(System.Windows.Media.Drawing)System.Windows.Application.Current.FindResource("_274_checkmark2DrawingGroup")
                       }
                   });
        IEnumerable<ButtonData> _contextButtons;

        public ICommand RefreshCommand { get; }
        public ICommand SaveCheckboxesCommand { get; private set; }
        ICommand AuthorizeAllCommand { get; set; }
    }
}
