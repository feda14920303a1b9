using MilaLio.CommonControls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Csbehere.CommonControls
{
    /// <summary>
    /// A column that a module's computation adds to its grid (see DynamicColumns).
    /// </summary>
    public abstract class ColumnDefAnc : ColumnDefLib
    {
        protected ColumnDefAnc(string aheader) : base(aheader) { }

        public abstract DataGridColumn CreateColumn();
    }

    public class TextColumnDef : ColumnDefAnc
    {
        private readonly Binding value;

        public TextColumnDef(string header, Binding value) : base(header)
        {
            this.value = value;
        }

        public override DataGridColumn CreateColumn() => new DataGridTextColumn { Header = header, Binding = value, IsReadOnly = true };
    }

    /// <summary>
    /// An editable text cell (when its binding is two-way) with a tool tip and one more bound property of the text box.
    /// </summary>
    public class AdvancedTextColumnDef : ColumnDefAnc
    {
        private readonly Binding value, tooltip;
        private readonly (DependencyProperty property, Binding binding) extra;

        public AdvancedTextColumnDef(string header, Binding value, Binding tooltip, (DependencyProperty, Binding) extra = default) : base(header)
        {
            this.value = value;
            this.tooltip = tooltip;
            this.extra = extra;
        }

        public override DataGridColumn CreateColumn()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, value);
            box.SetValue(TextBox.IsReadOnlyProperty, value.Mode != BindingMode.TwoWay);
            if (tooltip != null)
                box.SetBinding(FrameworkElement.ToolTipProperty, tooltip);
            if (extra.property != null)
                box.SetBinding(extra.property, extra.binding);
            return new DataGridTemplateColumn { Header = header, CellTemplate = new DataTemplate { VisualTree = box } };
        }
    }

    /// <summary>
    /// Puts the bound column definitions into a DataGrid: those with an index at that position,
    /// the others at the end; the ones put there before are removed first.
    /// </summary>
    public static class DynamicColumns
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source",
            typeof(IEnumerable<ColumnDefAnc>), typeof(DynamicColumns), new PropertyMetadata(null, SourceChanged));

        private static readonly DependencyProperty GeneratedProperty = DependencyProperty.RegisterAttached("Generated", typeof(bool), typeof(DynamicColumns));

        public static IEnumerable<ColumnDefAnc> GetSource(DependencyObject d) => (IEnumerable<ColumnDefAnc>)d.GetValue(SourceProperty);

        public static void SetSource(DependencyObject d, IEnumerable<ColumnDefAnc> value) => d.SetValue(SourceProperty, value);

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            foreach (var c in grid.Columns.Where(c => (bool)c.GetValue(GeneratedProperty)).ToList())
                grid.Columns.Remove(c);
            foreach (var def in (IEnumerable<ColumnDefAnc>)e.NewValue ?? Enumerable.Empty<ColumnDefAnc>())
            {
                var column = def.CreateColumn();
                column.SetValue(GeneratedProperty, true);
                if (def.index.HasValue && def.index.Value < grid.Columns.Count)
                    grid.Columns.Insert(def.index.Value, column);
                else
                    grid.Columns.Add(column);
            }
        }
    }

    /// <summary>
    /// Keys of the application's drawing resources.
    /// </summary>
    public static class DrawingGroups
    {
        public const string DG_Refresh = nameof(DG_Refresh);
        public const string DG_Save = nameof(DG_Save);
        public const string _085_printerDrawingGroup = nameof(_085_printerDrawingGroup);
    }
}
