/*
 * Starts the application by showing the installer wizard after the base startup runs.
 */
using System.Windows;

namespace Installer
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}
