using System.Windows;
using System.Windows.Controls;
using Lantavex.UI.Desktop;

namespace Csbehere.Modules.Persons
{
    public partial class PersonV : UserControlBase
    {
        public PersonV()
        {
            InitializeComponent();
        }

        private void Password1_PasswordChanged(object sender, RoutedEventArgs e) => ((PersonVM)DataContext).Password1Changed.Execute(sender);

        private void Password2_PasswordChanged(object sender, RoutedEventArgs e) => ((PersonVM)DataContext).Password2Changed.Execute(sender);
    }
}
