/*
 * Lists unauthorized work time changes and vacations, lets the user narrow them by people checked
 * in a person tree, and authorizes either selected rows or all visible rows after a Yes/No
 * confirmation. The constructor builds two permission sets for the logged person. The command
 * can-execute checks and DoAuthorizeAll both use these sets to exclude records the user may not
 * authorize. After an authorization, a PresenceAuthorizedNotification carrying the affected ids
 * goes out through Messenger. The view's data-context handler makes the main window re-read
 * ContextButtons.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Data;
using CSBeHereEFModel;
using Lantavex.UI.Generic;
using Lantavex.UI.Desktop;
using System.Collections.Generic;
using MilaLio.Modules;
using System.Linq;
using Csbehere.Utils;
using Csbehere.Messages;
using Csbehere.SpecificControls;
using System.Collections.Specialized;
using Csbehere.Properties;
using Lantavex.Base;
using static Csbehere.App;

namespace Csbehere.Modules.UnauthorizedPresence
{
    /// <summary>
    /// Interaction logic for UnauthorizedPresenceV.xaml
    /// </summary>
    public partial class UnauthorizedPresenceV : System.Windows.Controls.UserControl            
    {
        public UnauthorizedPresenceV()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every data context change so the main window's context buttons are rebuilt from
        /// the new data context.
        /// </summary>
        public void DataContextChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            Main.MainWindow.RefreshContextButtons();
        }
    }

    internal sealed class UnauthorizedPresenceVM : UnauthorizedPresenceBase, Lantavex.UI.Desktop.IHasContextButtons
    {
        RelayCommand<IList> _authorizeWtcsCommand;
        /// <summary>
        /// The parameter is the grid's selected rows. The command is enabled only if it holds at
        /// least one change without presauthid and every such change belongs to a person in
        /// PassPresenceChangablePeople, so one disallowed row disables the whole command. For
        /// example, with three rows where one is already authorized and two are authorized-able, it
        /// is enabled and passes just those two.
        /// </summary>
        public RelayCommand<IList> AuthorizeWtcsCommand
        {
            get
            {
                return _authorizeWtcsCommand ?? (_authorizeWtcsCommand =
                      new Lantavex.UI.Generic.RelayCommand<IList>(o =>
                      {
                          authorizeWtc(o.OfType<worktimechange>().Where(w => !w.presauthid.HasValue));
                      }, o => o != null
                      && o.OfType<worktimechange>().Any(wtc => !wtc.presauthid.HasValue)
                      && !o.OfType<worktimechange>().Any(w => !w.presauthid.HasValue && !PassPresenceChangablePeople.Contains(w.personid.NotNullFK())))
                      );
            }
        }

        RelayCommand<IList> _authorizeVacationsCommand;

        /// <summary>
        /// Works like AuthorizeWtcsCommand, but the person comes through personduty. A null
        /// BlockPresenceChangablePeople, which happens when no one is logged in, skips the
        /// permission check entirely.
        /// </summary>
        public RelayCommand<IList> AuthorizeVacationsCommand
        {
            get
            {
                return _authorizeVacationsCommand ?? (_authorizeVacationsCommand =
                      new Lantavex.UI.Generic.RelayCommand<IList>(o =>
                      {
                          authorizeVacations(o.OfType<vacation>().Where(vac => !vac.presauthid.HasValue));
                      },
                      o => o != null
                           && o.OfType<vacation>().Any(vac => !vac.presauthid.HasValue)
                           && (BlockPresenceChangablePeople == null ||
                               !o.OfType<vacation>().Any(v => !v.presauthid.HasValue && !BlockPresenceChangablePeople.Contains(v.personduty.personid.NotNullFK())))
                           )
                      );
            }
        }

        public PersonGroupByTreeVM PersonTree { get; }

        /// <summary>
        /// Ids of people whose records the current user may authorize. With no logged person, the
        /// pass set holds every person id in the context, while the block set is null, which the
        /// code reads as "no restriction".
        /// </summary>
        readonly HashSet<int> PassPresenceChangablePeople, BlockPresenceChangablePeople;

        public UnauthorizedPresenceVM(Expression<Func<worktimechange, bool>> worktimechangefilter
            , Expression<Func<vacation, bool>> vacationfilter
            , IEnumerable<int> people)
            : base(worktimechangefilter, vacationfilter, people)
        {
            if (LoggedPersonId.HasValue)
                PassPresenceChangablePeople = new HashSet<int>(_ctx.GetPersonsWithChangablePassPresence(LoggedPersonId.Value).Select(rp => rp.relatedpersonid));
            else
                PassPresenceChangablePeople = new HashSet<int>(_ctx.persons.Select(p => p.personid));

            if (LoggedPersonId.HasValue)
                BlockPresenceChangablePeople = new HashSet<int>(_ctx.GetPersonIdsWithChangableBlockPresence(LoggedPersonId.Value));
            else
                BlockPresenceChangablePeople = null;

            // The ?? binds to the whole union. Given people are used unchanged; otherwise the
            // work-time-change persons (none if WorkTimeChanges is null) are unioned, without
            // duplicates, with the vacation persons. ToList fixes the ids once for the tree filter
            // below.
            var treepersonids = (people ?? (WorkTimeChanges?.Select(wtc => wtc.personid.NotNullFK()) ?? Enumerable.Empty<int>()).Union(Vacations.Select(v => v.personduty.personid.NotNullFK()))).ToList();
                PersonTree = new PersonGroupByTreeVM(
                amalgamatePersGroups: true, ctx: null,
                filterLabelGroup: null, 
                filterOrgStruct: null,
                filterPerson: p => treepersonids.Contains(p.personid),
                showFilter: true
                );
            // Checking or unchecking people in the tree re-filters both grids.
            PersonTree.CheckedPeople.CollectionChanged += checkedPeople_CollectionChanged;
        }


        /// <summary>
        /// Builds both filters from the same date range with the base class helpers.
        /// </summary>
        public UnauthorizedPresenceVM(DateTime from, DateTime to, IEnumerable<int> people)
            : this(Worktimechangefilter(from, to), Vacationfilter(from, to), people)
        { }

        /// <summary>
        /// Does nothing unless the user answers Yes. On Yes, the notification carries the ids
        /// returned by authorizeWtcRun and an empty vacation id list.
        /// </summary>
        void authorizeWtc(IEnumerable<worktimechange> wtcs)
        {
            if (MessageBox.Show(authorizeWtcMsg(wtcs), Labels.PotvrzeniZmenyPracDoby, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var result = authorizeWtcRun(_ctx, wtcs, LoggedPersonId);
                Messenger<PresenceAuthorizedNotification>.Send(new PresenceAuthorizedNotification(result, Array.Empty<int>()));
            }
        }

        /// <summary>
        /// Mirrors authorizeWtc, sending the authorized vacation ids with an empty work time change
        /// list.
        /// </summary>
        void authorizeVacations(IEnumerable<vacation> vacations)
        {
            if (MessageBox.Show(authorizeVacationsMsg(vacations), Labels.PotvrzeniZmenyPracDoby, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var vacscautorized = authorizeVacationsRun(_ctx, vacations, LoggedPersonId);
                Utils.Messenger<PresenceAuthorizedNotification>.Send(new PresenceAuthorizedNotification(Array.Empty<int>(), vacscautorized));
            }
        }

        /// <summary>
        /// Refreshing the default views re-runs FilterWtc and FilterVacations. Only WorkTimeChanges
        /// is null-checked here; Vacations is refreshed without a check.
        /// </summary>
        void checkedPeople_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionViewSource.GetDefaultView(WorkTimeChanges)?.Refresh();
            CollectionViewSource.GetDefaultView(Vacations).Refresh();
        }

        /// <summary>
        /// Disposes the context that all loading, authorization and reload calls here go through.
        /// </summary>
        public void Dispose()
        {
            _ctx.Dispose();
        }

        /// <summary>
        /// A new array is built on each read. FindResource throws if the drawing key is missing
        /// from the application resources.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons => new ButtonData[]
        {
            new ButtonData(){Action = DoAuthorizeAll
                , Label = Labels.AutorizujVse
                ,Drawing = (System.Windows.Media.Drawing)Application.Current.FindResource("_274_checkmark2DrawingGroup")}
        };

        /// <summary>
        /// Reads the default views, so only rows passing the current filter count. For example,
        /// with 5 visible unauthorized rows of which 3 are authorizable, it asks about 3 and notes
        /// the remaining 2. With 0 authorizable but 5 unauthorized, it shows the no-permission
        /// message; with 0 unauthorized, it shows the nothing-to-authorize message.
        /// </summary>
        private void DoAuthorizeAll()
        {
            List<worktimechange> notauthorizedWtc;
            if (WorkTimeChanges != null)
                notauthorizedWtc = CollectionViewSource.GetDefaultView(WorkTimeChanges).Cast<worktimechange>().Where(wtc => !wtc.presauthid.HasValue).ToList();
            else
                notauthorizedWtc = new List<worktimechange>();

            List<vacation> notauthorizedVacs = CollectionViewSource.GetDefaultView(Vacations).Cast<vacation>().Where(v => !v.presauthid.HasValue).ToList();

            int allNotauthorizedPresLength = notauthorizedWtc.Count + notauthorizedVacs.Count;

            List<worktimechange> autorizableWtc = notauthorizedWtc.Where(w => PassPresenceChangablePeople.Contains(w.personid.NotNullFK())).ToList();
            List<vacation> autorizableVacs = notauthorizedVacs.Where(v => BlockPresenceChangablePeople == null || BlockPresenceChangablePeople.Contains(v.personduty.personid.NotNullFK())).ToList();

            int authorizableLength = autorizableWtc.Count + autorizableVacs.Count;

            if (authorizableLength > 0)
            {
                string msg = string.Format(Labels.PotvrditVsechnyPrezence, authorizableLength);
                if (allNotauthorizedPresLength > authorizableLength)
                {
                    msg += Environment.NewLine +
                        $"K potvrzení zbylých {allNotauthorizedPresLength - authorizableLength} prezencí nemáte oprávnění.";
                }
                    
                if (MessageBox.Show(msg, Labels.PotvrzeniZmenyPracDoby, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    int[] wtcids = autorizableWtc.Select(wtc => wtc.worktimechangeid).ToArray();
                    int[] vacids = autorizableVacs.Select(v => v.vacationid).ToArray();
                    // The entities are reloaded afterwards so presauthid and presauth reflect the
                    // database, because the filters and command checks read those properties.
                    _ctx.TestAndAuthorizePresences(wtcids, vacids, LoggedPersonId);
                    foreach (var wtc in autorizableWtc)
                        _ctx.Entry(wtc).Reload();
                    foreach (var vac in autorizableVacs)
                        _ctx.Entry(vac).Reload();

                    Messenger<PresenceAuthorizedNotification>.Send(new PresenceAuthorizedNotification(wtcids, vacids));
                }
            }
            else if (allNotauthorizedPresLength > 0)
                MessageBox.Show("Nemáte oprávnění k autorizaci žádné ze zobrazených prezencí.");
            else
                MessageBox.Show(Labels.ZadnaNeautorizovanaPrezence);
        }   

        /// <summary>
        /// Keeps a change only when its person is checked and it has no presauth, so authorized
        /// rows drop out on the next refresh. The cast throws if the view holds other types.
        /// </summary>
        public Predicate<object> FilterWtc => obj =>
        {
            worktimechange wtc = (worktimechange)obj;
            return PersonTree.CheckedPeople.Any(cp => cp.personid == wtc.personid && wtc.presauth == null);
        };

        /// <summary>
        /// Same rule for vacations, matching the person through personduty.
        /// </summary>
        public Predicate<object> FilterVacations => obj =>
        {
            vacation vac = (vacation)obj;
            return PersonTree.CheckedPeople.Any(cp => cp.personid == vac.personduty.personid && vac.presauth == null);
        };

        public string TabTitle => Labels.NeautorizovanePodklady;

        /// <summary>
        /// These three layout values collapse the work time change grid, its minimum height and the
        /// splitter when WorkTimeChanges is null.
        /// </summary>
        public double WorkTimeChangesMinHeight => WorkTimeChanges == null ? 0 : 20;
        public GridLength WorkTimeChangesHeight => (WorkTimeChanges != null) ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        public GridLength SplitterHeight => new GridLength(WorkTimeChanges == null ? 0 : 5);
    }
}
