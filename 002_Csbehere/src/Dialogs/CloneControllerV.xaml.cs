/*
 * Modal dialog that picks a source controller and clones it onto the given target when confirmed.
 */
using System.Windows;

namespace Csbehere.Dialogs
{
    public partial class CloneControllerV : Window
    {
        public CloneControllerV()
        {
            InitializeComponent();
        }

        public bool Execute(int targetcontrollerid)
        {
            var vm = new CloneControllerVM(targetcontrollerid);
            DataContext = vm;
            if (ShowDialog() == true)
            {
                // The clone runs only after OK has closed the dialog with true.
                vm.ProcessClone();
                return true;
            }
            return false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // With no source chosen, OK leaves the dialog open.
            if (((CloneControllerVM)DataContext).Source != null)
                DialogResult = true;
        }
    }
}
