/*
 * Code-behind for the About window. It fills an AboutVM with version, database and licence details
 * plus the add-in list. It also routes a hidden Ctrl+F1 toggle and the OK and Cancel buttons into
 * the view model's secret mode, where a customer ID and note are read from and saved to the
 * licence server.
 */
using Csbehere.AddInAccess;
using Csbehere.AddInInterfaces;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Logging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

#nullable enable

namespace Csbehere.Dialogs
{
    public partial class AboutV : Window
    {
        private static BitmapSource? _warningIcon;
        public static BitmapSource WarningIcon
        {
            get
            {
                // Converted from the system warning icon on first use and cached for every later
                // window.
                return _warningIcon ??= Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        private AboutVM aboutVM;
        public AboutV()
        {
            InitializeComponent();
            DateTime? validto = null;
            // If the server call does not run the callback, validto stays null.
            ServerAccess.InvokeNoThrow(cbha => validto = cbha.LicenseValidTo());
            using (var ctx = new CsbehereDbContext())
            {
                aboutVM = new AboutVM
                    {
                        Verze = $"{Assembly.GetExecutingAssembly().GetName().Version}",
                        Server = ctx.GetDataSource(),
                        Database = ctx.GetDatabase(),
                        DBVersion = ctx.csbehereglobals.Single().dbversion,
                        CustomerID = ctx.csbehereglobals.Single().cid,
                        LicenceID = ctx.csbehereglobals.Single().lid,
                        LicenceValidTo = validto,
                        WarningIcon = WarningIcon,
                        Addins = AddinStore.Addins
                    };
            }
            this.DataContext = aboutVM;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        private void GroupBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the left Ctrl key counts. Each press toggles the mode, and switching it on
            // triggers a reload in the view model.
            if (e.Key == Key.F1 && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                aboutVM.IsSecretMode = !aboutVM.IsSecretMode;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            aboutVM.IsSecretMode = false;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // When the secret values did not load, the fields may hold placeholder text; nothing
            // is sent, and secret mode ends.
            if (!aboutVM.SecretModeLoaded)
            {
                aboutVM.IsSecretMode = false;
                MessageBox.Show("Nelze kontaktovat licencni server - změny neuloženy");
            }
            else
                ServerAccess.InvokeNoThrow(cbha =>
                {
                    cbha.SetLicenceProperties(aboutVM.CustomerExternalID, aboutVM.CustomerNote);
                    aboutVM.IsSecretMode = false;
                });
        }
    }
}
