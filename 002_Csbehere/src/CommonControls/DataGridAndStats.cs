using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Csbehere.CommonControls
{
    /// <summary>
    /// A grid with the count of its rows below it; the columns are given as Columns.
    /// </summary>
    [ContentProperty(nameof(Columns))]
    public class DataGridAndStats : DockPanel
    {
        public DataGrid InnerGrid { get; } = new DataGrid { AutoGenerateColumns = false };

        public ObservableCollection<DataGridColumn> Columns => InnerGrid.Columns;

        public DataGridAndStats()
        {
            var stats = new TextBlock();
            stats.SetBinding(TextBlock.TextProperty, new Binding("Items.Count") { Source = InnerGrid, StringFormat = "Počet: {0}" });
            SetDock(stats, Dock.Bottom);
            Children.Add(stats);
            Children.Add(InnerGrid);
        }
    }
}
