/*
 * Edit view and view model for one worktimerounding. The view model reads related people, teams
 * and non-work activities from its dbctx and maps the optional automatic pause onto a single
 * on/off flag. It edits the rounding's activityxforms through EditActXFormV dialogs, and Save
 * deletes detached activityxforms before the base save runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using Csbehere.Dialogs;
using Csbehere.Modules.TeamUserOrganizer;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using TimeSpan = System.TimeSpan;

namespace Csbehere.Modules.WorkTimeRoundings
{
    /// <summary>
    /// Interaction logic for WorkTimeRoundingV.xaml
    /// </summary>
    public partial class WorkTimeRoundingV
        : UserControlBase
    {
        public WorkTimeRoundingV()
        {
            InitializeComponent();
        }
    }

    public class WorkTimeRoundingVM
        : ItemVMBase<worktimerounding>
    {

        public IEnumerable<person> RoundingPeople
        {
            get
            {
                // Queried again on every read, so the list shows dbctx at that moment rather than
                // a cached copy.
                return dbctx.persons.Where(p => p.worktimeroundingid == CurrentItem.worktimeroundingid).ToList();
            }
        }

        public IEnumerable<team> RoundingTeams
        {
            get
            {
                return dbctx.teams.Where(p => p.worktimeroundingid == CurrentItem.worktimeroundingid).ToList();
            }
        }

        public IEnumerable<activity> NonWorkActivities
        {
            get
            {
                // Leaves out activities whose presencemode is Level1active. The rest keep their
                // normalordering order.
                return dbctx.activities
                    .OrderBy(a => a.normalordering)
                    .Where(a => a.presencemode != PresenceMode.Level1active)
                    .ToList();
            }
        }

        public override string TabTitle
        {
            get { return "Zaokrouhlení: " + CurrentItem.name; }
        }

        public bool CreatePauseActive
        {
            get
            {
                // The pause fields must either all be null (false) or have both createpause_after
                // and createpause_length set (true). For example, after set with length null, or
                // only activity set, falls through to the exception.
                if (    CurrentItem.createpause_after == null
                    && (CurrentItem.createpause_length == null && CurrentItem.activity == null))
                    return false;
                if (    CurrentItem.createpause_after != null
                    && (CurrentItem.createpause_length != null))
                    return true;

                throw new Exception("createpausae invalid combination!");
            }
            set
            {
                if (value)
                {
                    // Turning the pause on keeps existing values. It fills the defaults (6 h
                    // after, 30 min long) only when createpause_after is empty.
                    if (CurrentItem.createpause_after == null)
                    {
                        CurrentItem.createpause_after = new TimeSpan(6, 0, 0);
                        CurrentItem.createpause_length = new TimeSpan(0, 30, 0);
                    }
                }
                else
                {
                    CurrentItem.createpause_after = null;
                    CurrentItem.createpause_length = null;
                    CurrentItem.activity = null;
                    // The activity notification is raised here so bindings on it refresh after it
                    // is cleared.
                    CurrentItem.RaisePropertyChanged(nameof(CSBeHereEFModel.worktimerounding.activity));
                }
            }
        }


        protected override bool Save()
        {
            // Every tracked activityxform whose worktimerounding is null, such as one taken out of
            // the collection by DeleteXForm, is removed from dbctx so that saving deletes it.
            foreach (var removedentry in dbctx.ChangeTracker.Entries<activityxform>())
                if(removedentry.Entity.worktimerounding == null)
                    dbctx.activityxforms.Remove(removedentry.Entity);

            return base.Save();
        }

        private void _addxform()
        {
            var w = new EditActXFormV();
            // The new entity is added to CurrentItem.activityxforms only if the dialog returns
            // true. On cancel it is dropped.
            var ax = new activityxform();
            w.DataContext = new EditActXFormVM(
                dbctx.activities.OrderBy(a => a.normalordering),
                dbctx.weekschedules)
            { ax = ax };
            if (w.ShowDialog() == true)
            {
                CurrentItem.activityxforms.Add(ax);
            }
        }

        private void _editxform(activityxform ax)
        {
            var w = new EditActXFormV();
            // The dialog edits a copy, so cancelling leaves ax unchanged. On OK the four fields
            // are copied back.
            var eaxv = new activityxform
            {
                fromactivity = ax.fromactivity,
                condition = ax.condition,
                weekschedule = ax.weekschedule,
                toactivity = ax.toactivity
            };
            w.DataContext = new EditActXFormVM(
                dbctx.activities.OrderBy(a => a.normalordering),
                dbctx.weekschedules)
            { ax = eaxv };
            if (w.ShowDialog() == true)
            {
                ax.fromactivity = eaxv.fromactivity;
                ax.condition = eaxv.condition;
                ax.weekschedule = eaxv.weekschedule;
                ax.toactivity = eaxv.toactivity;
            }
        }

        public RelayCommand AddXForm
        {
            get { return new RelayCommand(_addxform); }
        }

        public RelayCommand<activityxform> EditXForm
        {
            get { return new RelayCommand<activityxform>(_editxform); }
        }

        public RelayCommand<activityxform> DeleteXForm
        {
            // Taking the entry out of the collection only detaches it; Save then deletes the row.
            get { return new RelayCommand<activityxform>(ax => CurrentItem.activityxforms.Remove(ax)); }
        }
    }
}
