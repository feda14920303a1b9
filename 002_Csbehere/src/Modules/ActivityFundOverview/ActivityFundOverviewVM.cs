/*
 * Runs ActivityFundComputer for the checked people, the interval and the reference day, which
 * yields one value set per duty and activity. Compute groups these by duty into rows ordered by
 * surname and first name, and makes four columns per activity that bind into each row's dictionary
 * by activity id. Funds and Columns are replaced together and announced only after the context is
 * disposed, since the grid needs both to match.
 */
using Csbehere.CommonControls;
using Csbehere.SpecificControls;
using Csbehere.Utils.Converters;
using CSBeHereEFModel;
using Lantavex.Base;
using Lantavex.UI.Desktop;
using Lantavex.UI.Generic;
using MilaLio.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Csbehere.Modules.ActivityFundOverview
{
    /// <summary>
    /// Per duty of the checked people, its funded activities' time taken before the reference day,
    /// time planned after it, the fund left on it and the fund left after the planned time.
    /// </summary>
    public class ActivityFundOverviewVM : VMBase, IHasContextButtons
    {
        /// <summary>
        /// The interval defaults to the current calendar year and the reference day to today.
        /// </summary>
        public DateTime From { get; set; } = DateTime.Today.FirstDayOfYear();
        public DateTime To { get; set; } = DateTime.Today.LastDayOfYear();
        public DateTime ReferenceDate { get; set; } = DateTime.Today;

        public PersonGroupByTreeVM PersonTree { get; } = new PersonGroupByTreeVM();

        public List<persondutyactivityfunds> Funds { get; private set; }

        public IEnumerable<ColumnDefAnc> Columns { get; private set; }

        public void Compute()
        {
            // Marks the application busy while the database work runs.
            AppBusyManager.SetBusyState();
            using (var ctx = new CsbehereDbContext())
            {
                // Null entries of the tree's checked people are skipped; only person ids go to the
                // computer.
                var values = new ActivityFundComputer(ctx, From, To, ReferenceDate, PersonTree.CheckedPeople.Where(p => p != null).Select(p => p.personid).ToArray()).Compute().ToList();
                Funds = values.GroupBy(v => v.personduty).OrderBy(g => g.Key.person.lastname).ThenBy(g => g.Key.person.firstname)
                    .Select(g => new persondutyactivityfunds { PersonDuty = g.Key, ActivityValues = ToDictionary(g) }).ToList();
                // Each activity gives four columns in normalordering order, so two activities
                // found in the values give eight columns whatever the number of duties.
                Columns = values.Select(v => v.activity).Distinct().OrderBy(a => a.normalordering).SelectMany(a => new ColumnDefAnc[]
                {
                    Column(a, "čerpáno", nameof(activityvalues.lastdays_ts)),
                    Column(a, "plánováno", nameof(activityvalues.planned_ts)),
                    Column(a, "zůstatek", nameof(activityvalues.fundtodayearly_ts)),
                    Column(a, "zůstatek po plánovaném", nameof(activityvalues.futurefundyearly_ts))
                }).ToList();
            }
            RaisePropertyChanged(nameof(Funds));
            RaisePropertyChanged(nameof(Columns));
        }

        private static DefaultingDictionary<int, activityvalues> ToDictionary(IEnumerable<activityvalues> values)
        {
            // Null is the default, so a duty with no value for some activity binds that activity's
            // cells to null.
            var d = new DefaultingDictionary<int, activityvalues>(null);
            foreach (var v in values)
                d.Add(v.activity.activityid, v);
            return d;
        }

        /// <summary>
        /// The header puts the activity name over the caption, and the binding path has the form
        /// ActivityValues[7].planned_ts for an activity with id 7, shown through
        /// TimeSpanHMSConverter.
        /// </summary>
        private static ColumnDefAnc Column(activity a, string caption, string member) =>
            new TextColumnDef(a.name + Environment.NewLine + caption,
                new Binding($"{nameof(persondutyactivityfunds.ActivityValues)}[{a.activityid}].{member}") { Mode = BindingMode.OneWay, Converter = new TimeSpanHMSConverter() });

        private IEnumerable<ButtonData> _contextButtons;
        /// <summary>
        /// Built once, on first read; F5 or the button runs Compute.
        /// </summary>
        public IEnumerable<ButtonData> ContextButtons => _contextButtons ??= new[]
        {
            new ButtonData { Action = Compute, Label = Properties.Labels.Aktualizovat, Drawing = (Drawing)Application.Current.FindResource("DG_Refresh"), Key = Key.F5 }
        };
    }
}
