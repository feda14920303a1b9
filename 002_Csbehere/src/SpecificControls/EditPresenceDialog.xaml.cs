using System.Windows;

namespace Csbehere.SpecificControls
{
    public partial class EditPresenceDialog : Window
    {
        public EditPresenceDialog()
        {
            InitializeComponent();
        }

        private void OK_Click(object sender, RoutedEventArgs e) => DialogResult = true;
    }
}
