// Stands in for Microsoft.Reporting.WinForms.ReportViewer (NuGet Microsoft.ReportingServices.ReportViewerControl.Winforms,
// not served here): a WinForms control that shows its local report's title, parameters and data rows as plain text.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : Control
    {
        public ReportViewer()
        {
            LocalReport = new LocalReport();
            ResizeRedraw = true;
        }

        public LocalReport LocalReport { get; private set; }

        /// <summary>Drops the report definition, data sources and parameters.</summary>
        public void Reset()
        {
            LocalReport = new LocalReport();
            Invalidate();
        }

        public void RefreshReport()
        {
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, string.Join("\n", LocalReport.TextLines()), Font, ClientRectangle, ForeColor, TextFormatFlags.Left | TextFormatFlags.Top);
        }
    }
}
