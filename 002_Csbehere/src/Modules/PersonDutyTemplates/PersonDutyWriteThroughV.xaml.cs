/*
 * Shows a modal dialog that applies a duty template. Execute binds a PersonDutyWriteThroughVM
 * built from the template. It calls DoIt and returns true only when the dialog closes with
 * DialogResult true; otherwise it returns false and nothing is applied.
 */
using CSBeHereEFModel;
using System.Windows;

namespace Csbehere.Modules.PersonDutyTemplates
{
    /// <summary>
    /// Interaction logic for PersonDutyWriteThroughV.xaml
    /// </summary>
    public partial class PersonDutyWriteThroughV : Window
    {
        public PersonDutyWriteThroughV()
        {
            InitializeComponent();
        }

        public bool Execute(persondutytemplate pdt)
        {
            PersonDutyWriteThroughVM vm = new PersonDutyWriteThroughVM(pdt);
            DataContext = vm;

            if (ShowDialog() == true)
            {
                // Apply and quit button.
                vm.DoIt();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting DialogResult closes the modal window and makes ShowDialog return true.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
