using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Csbehere.SpecificControls
{
    /// <summary>
    /// Appends to a DataGrid one template column per (header, cell template) of the bound list,
    /// replacing those it appended before; the grid's own columns stay first.
    /// </summary>
    public static class TemplateColumns
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.RegisterAttached("Source",
            typeof(IEnumerable<Tuple<string, DataTemplate>>), typeof(TemplateColumns), new PropertyMetadata(null, SourceChanged));

        private static readonly DependencyProperty GeneratedProperty = DependencyProperty.RegisterAttached("Generated", typeof(bool), typeof(TemplateColumns));

        public static IEnumerable<Tuple<string, DataTemplate>> GetSource(DependencyObject d) => (IEnumerable<Tuple<string, DataTemplate>>)d.GetValue(SourceProperty);

        public static void SetSource(DependencyObject d, IEnumerable<Tuple<string, DataTemplate>> value) => d.SetValue(SourceProperty, value);

        private static void SourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (DataGrid)d;
            foreach (var c in grid.Columns.Where(c => (bool)c.GetValue(GeneratedProperty)).ToList())
                grid.Columns.Remove(c);
            foreach (var t in (IEnumerable<Tuple<string, DataTemplate>>)e.NewValue ?? Enumerable.Empty<Tuple<string, DataTemplate>>())
            {
                var column = new DataGridTemplateColumn { Header = t.Item1, CellTemplate = t.Item2 };
                column.SetValue(GeneratedProperty, true);
                grid.Columns.Add(column);
            }
        }
    }
}
