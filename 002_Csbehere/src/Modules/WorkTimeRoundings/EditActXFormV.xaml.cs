/*
 * A modal window and its view model for editing one activityxform. The view model holds the
 * activity and week schedule lists to choose from, plus a SelectionOK flag that is reported as
 * changed whenever the edited entity changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lantavex.Utils.Generic;
using CSBeHereEFModel;
using System.ComponentModel;
using CSBeHereEFPlus;

namespace Csbehere.Modules.WorkTimeRoundings
{
    /// <summary>
    /// Interaction logic for EditActXFormV.xaml
    /// </summary>
    public partial class EditActXFormV : Window
    {
        public EditActXFormV()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes the window and makes ShowDialog return true.
        /// WorkTimeRoundingVM applies the edit only in that case.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }

    class EditActXFormVM
        : INotifyPropertyChanged
    {
        public EditActXFormVM(
            IEnumerable<activity> aallactivities,
            IEnumerable<weekschedule> aallweekschedules)
        {
            // ToList runs the passed queries once, so both lists stay fixed while the dialog is
            // open.
            AllActivities = aallactivities.ToList();
            AllWeekSchedules = aallweekschedules.ToList();
        }


        private activityxform _ax;
        public activityxform ax
        {
            get { return _ax; }
            set
            {
                _ax = value;
                // Any property change on the edited entity is reported as a change of SelectionOK,
                // so bindings to it re-evaluate.
                ax.PropertyChanged += (s, e) =>
                    PropertyChanged?.Invoke(this,
                        new PropertyChangedEventArgs(nameof(SelectionOK)));
            }
        }

        public List<activity> AllActivities { get; }
        public List<weekschedule> AllWeekSchedules { get; }


        public bool SelectionOK
        {
            get
            {
                // For example, UnknownWeekSchedule with both activities set but no weekschedule
                // gives false. Any other condition except Any needs only the two activities.
                return ax.fromactivity != null
                  && ax.condition != ActivityXFormCondition.Any
                  && ax.toactivity != null
                  && (ax.condition != ActivityXFormCondition.UnknownWeekSchedule
                        || ax.weekschedule != null);
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
    }
}
