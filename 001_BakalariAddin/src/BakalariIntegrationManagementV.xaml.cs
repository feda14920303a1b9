/*
 * Code-behind for the integration settings screen; because a WPF PasswordBox's Password cannot be
 * data-bound, each change is copied by hand into the current setting's APIPassword, which assumes
 * the DataContext is BakalariIntegrationManagementVM.
 */
using Lantavex.UI.Desktop;
using Csbehere.Modules;
using CSBeHereEFModel;
using System.Windows;
using System.Windows.Controls;


namespace BakalariAddin
{
    /// <summary>
    /// Interaction logic for BakalariIntegrationManagementV.xaml
    /// </summary>
    public partial class BakalariIntegrationManagementV : UserControlBase
    {
        public BakalariIntegrationManagementV()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((BakalariIntegrationManagementVM)this.DataContext).CurrentItem.APIPassword = ((PasswordBox)sender).Password;
        }
    }
}
