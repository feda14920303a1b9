/*
 * Code-behind for the WPF control registered for the authentication-export job; when it first
 * loads it creates its own BakalariExportAuthenticationsJobVM as DataContext.
 */
using MilaLio.Scheduling;
using System.Windows;
using System.Windows.Controls;

namespace BakalariAddin
{
    /// <summary>
    /// Interaction logic for BakalariExportAuthenticationsJobV.xaml
    /// </summary>
    [JobMetadata(DisplayName = "Bakaláři - export průchodů", JobType = typeof(QuasaTia.BakalariExportAuthenticationsJob))]
    public partial class BakalariExportAuthenticationsJobV : UserControl
    {
        public BakalariExportAuthenticationsJobV()
        {
            InitializeComponent();
            this.Loaded += BakalariExportAuthenticationsJob_Loaded;
        }

        private void BakalariExportAuthenticationsJob_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = new BakalariExportAuthenticationsJobVM();
            // Detaching keeps a later Loaded event from replacing the view model and its
            // selection.
            this.Loaded -= BakalariExportAuthenticationsJob_Loaded;
        }
    }
}
