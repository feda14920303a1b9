/*
 * WPF control whose JobMetadata attribute ties it to Stravne5ImportPeopleJob under a display name;
 * its only code builds the XAML-defined layout.
 */
using MilaLio.Scheduling;
using MilaLio.Scheduling.Jobs;
using System.Windows;
using System.Windows.Controls;

namespace Skola.StravneImport
{
    /// <summary>
    /// Interaction logic for Stravne5ImportPeopleJobV.xaml
    /// </summary>
    [JobMetadata(DisplayName = "Stravné 5 - import osob", JobType = typeof(Stravne5ImportPeopleJob))]
    public partial class Stravne5ImportPeopleJobV : UserControl
    {
        public Stravne5ImportPeopleJobV()
        {
            // Loads the XAML markup through the generated partial class, so named elements exist
            // only after this call.
            InitializeComponent();
        }
    }
}
