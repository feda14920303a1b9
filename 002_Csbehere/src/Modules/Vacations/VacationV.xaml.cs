using System.Windows;

namespace Csbehere.Modules.Vacations
{
    public partial class VacationV : Window
    {
        public VacationV()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
