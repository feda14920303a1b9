using System.Windows;
using System.Windows.Controls;

namespace Csbehere.SpecificControls
{
    public partial class PasswordChangeControl : UserControl
    {
        public PasswordChangeControl()
        {
            InitializeComponent();
        }

        private void Change_Click(object sender, RoutedEventArgs e)
        {
            ((PasswordChangeVM)DataContext).ChangePassword(OldPassword.Password, NewPassword1.Password, NewPassword2.Password);
        }
    }
}
