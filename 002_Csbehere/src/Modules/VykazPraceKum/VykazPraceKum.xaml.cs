/*
 * Registers this user control as a module through a custom attribute and, when the control is
 * built, loads a report definition from a memory stream into its report viewer.
 */
using System.Windows.Controls;
using System.IO;
using Lantavex.UI.Desktop;
using Csbehere.Properties;
using MilaLio.Resources;

namespace Csbehere.Modules.VykazPraceKum
{
    class VykazPraceKumModuleInfo : ModuleInfoAttribute
    {
        public VykazPraceKumModuleInfo() : base("WorkListCumm", TreePositions.Vyhodnoceni.Vykazy, Labels.VykazPraceKumulativni, AccessLevelNames.Simple) { }
    }

    [VykazPraceKumModuleInfo]
    public partial class VykazPraceKum : UserControl
    {
        public VykazPraceKum()
        {
            InitializeComponent();
            _reportViewer.LocalReport.DisplayName = Labels.VykazPrace;
            // The definition comes from the Reports resource rather than a file on disk.
            _reportViewer.LocalReport.LoadReportDefinition(new MemoryStream(Reports.VykazPraceKum));
        }
    }
}
