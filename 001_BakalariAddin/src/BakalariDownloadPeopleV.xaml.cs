/*
 * Code-behind for a WPF control registered for the people-import job; on its first Loaded event it
 * creates a BakalariDownloadPeopleVM as its DataContext.
 */
using MilaLio.Scheduling;
using System.Windows;
using System.Windows.Controls;

namespace BakalariAddin
{
    /// <summary>
    /// Interaction logic for BakalariDownloadPeopleV.xaml
    /// </summary>
    [JobMetadata(DisplayName = "Bakaláři - import osob", JobType = typeof(MilaLio.Scheduling.Jobs.BakalariDownloadPeopleJob))]
    public partial class BakalariDownloadPeopleV : UserControl
    {
        public BakalariDownloadPeopleV()
        {
            InitializeComponent();
            this.Loaded += BakalariDownloadPeople_Loaded;
        }

        private void BakalariDownloadPeople_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = new BakalariDownloadPeopleVM();
            // Unhooking matters because WPF raises Loaded again on re-entry to the tree, which
            // would otherwise replace the view model.
            this.Loaded -= BakalariDownloadPeople_Loaded;
        }
    }
}
