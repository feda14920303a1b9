/*
 * Builds a report window in code: the report's summary on top, the caller's buttons at the bottom
 * right, and a list of the log's messages filling the rest. Show gives it one closing button,
 * while CancellableReportViewer gives it Pokračovat and Storno and returns the dialog result.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CSBeHereReports.Reports;

namespace CSBeHereReports
{
    /// <summary>
    /// Shows a report after an action: its title, summary and, for a log, its lines.
    /// </summary>
    public static class ReportViewDialog
    {
        public static void Show(BHReportBase report)
        {
            // The single button is both cancel and default, so Esc, Enter or a click all close the
            // window.
            ReportWindow(report, new Button { Content = "Zavřít", IsCancel = true, IsDefault = true, Width = 80, Margin = new Thickness(4) }).ShowDialog();
        }

        internal static Window ReportWindow(BHReportBase report, params Button[] buttons)
        {
            var panel = new DockPanel { Margin = new Thickness(4) };
            var summary = new TextBlock { Text = report.Summary, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(4) };
            DockPanel.SetDock(summary, Dock.Top);
            panel.Children.Add(summary);
            var buttonpanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var b in buttons)
                buttonpanel.Children.Add(b);
            DockPanel.SetDock(buttonpanel, Dock.Bottom);
            panel.Children.Add(buttonpanel);
            // The list is added last so the DockPanel fills the remaining space with it; for a
            // report that is not a LogReport its ItemsSource is null and it stays empty.
            panel.Children.Add(new ListBox { ItemsSource = (report as LogReport)?.Messages.Select(m => m.message).ToList() });
            return new Window { Title = report.Title, Content = panel, Width = 600, Height = 450, WindowStartupLocation = WindowStartupLocation.CenterScreen };
        }
    }

    /// <summary>
    /// Shows a log and asks whether to go on: true on Pokračovat, false on Storno.
    /// </summary>
    public class CancellableReportViewer
    {
        public bool? Execute(LogReport report)
        {
            var ok = new Button { Content = "Pokračovat", IsDefault = true, Width = 80, Margin = new Thickness(4) };
            var window = ReportViewDialog.ReportWindow(report, ok, new Button { Content = "Storno", IsCancel = true, Width = 80, Margin = new Thickness(4) });
            // Only Pokračovat sets DialogResult to true, which also closes the window; Storno, as
            // the cancel button, and closing by the title bar both give false.
            ok.Click += (s, e) => window.DialogResult = true;
            return window.ShowDialog();
        }
    }
}
