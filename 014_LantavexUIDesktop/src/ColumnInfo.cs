/*
 * Snapshots a DataGridColumn's header, checkbox kind, rendered width, sort path and value binding,
 * so rows can be read later without the grid. Bound columns supply Binding, combo columns supply
 * SelectedValueBinding plus the lookup list and paths, and template columns have the binding found
 * in a freshly loaded cell template. ProcessObject maps a stored value to what the column
 * displays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Lantavex.UI.Generic;

namespace Lantavex.UI.Desktop
{
    /// <summary>
    /// Info o sloupci
    /// </summary>
    public class ColumnInfo
    {
        public string Header { get; internal set; }
        public bool Checkboxes { get; internal set; }
        public double Width { get; internal set; }
        public BindingBase binding { get; internal set; }
        public string SortMemberPath { get; internal set; }
        IEnumerable comboitemssource;
        string comboselectedvaluepath;
        string combodisplaymemberpath;

        /// <summary>
        /// Checks the common shape first, a ContentControl whose content is a TextBlock. Otherwise
        /// it takes the Text binding of the first descendant TextBlock that has one, or null when
        /// none does.
        /// </summary>
        BindingBase GetBindingFromDepObj(DependencyObject obj)
        {
            if (obj is ContentControl cc && cc.Content is TextBlock tb)
            {
                return BindingOperations.GetBindingBase(tb, TextBlock.TextProperty);
            }
            return obj
                .FindVisualChildren<TextBlock>()
                .Select(textBlock => BindingOperations.GetBindingBase(textBlock, TextBlock.TextProperty))
                .FirstOrDefault(bb => bb != null);
        }

        public ColumnInfo(DataGridColumn c)
        {
            Header = c.Header.ToString();
            Checkboxes = c is DataGridCheckBoxColumn;
            Width = c.ActualWidth;
            SortMemberPath = c.SortMemberPath;
            if (c is DataGridBoundColumn db)
            {
                binding = db.Binding;
            }
            else if (c is DataGridComboBoxColumn co)
            {
                binding = co.SelectedValueBinding;
                comboitemssource = co.ItemsSource;
                comboselectedvaluepath = co.SelectedValuePath;
                combodisplaymemberpath = co.DisplayMemberPath;
            }
            else if (c is DataGridTemplateColumn dt)
            {
                binding = GetBindingFromDepObj(dt.CellTemplate.LoadContent());
            }
        }

        /// <summary>
        /// Non-combo columns pass obj through unchanged. For a combo column, it scans for the item
        /// whose selected-value property equals obj and returns its display-member value, e.g. item
        /// {Id=2, Name="B"} with paths Id and Name turns 2 into "B". No match returns null.
        /// </summary>
        public object ProcessObject(object obj)
        {
            if (comboitemssource == null) return obj;
            foreach (object o in comboitemssource)
            {
                Type t = o.GetType();
                if (t.GetProperty(comboselectedvaluepath).GetValue(o).Equals(obj))
                {
                    return t.GetProperty(combodisplaymemberpath).GetValue(o);
                }
            }
            return null;
        }
    }
}
