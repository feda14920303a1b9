/*
 * Attached properties that, placed on a DataGrid, hand back the grid itself and its own Columns
 * collection, so markup can bind to them. Both properties coerce every incoming value. DataGrid
 * always resolves to the object it is attached to. DataGridColumns resolves to that grid's Columns
 * and throws when given any other non-null collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Lantavex.UI.Desktop.Behaviours
{
	public class DataGridBinding
	{
		/// <summary>
		/// Coerce replaces whatever value is set with the object the property sits on, so reading
		/// it back yields that host object.
		/// </summary>
		public static readonly DependencyProperty DataGridProperty =
			DependencyProperty.RegisterAttached("DataGrid", typeof(DataGrid), typeof(DataGridBinding),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(Changed), new CoerceValueCallback(Coerce)));

		public static DataGrid GetDataGrid(DependencyObject obj)
		{
			return (DataGrid)obj.GetValue(DataGridProperty);
		}
		public static void SetDataGrid(DependencyObject obj, DataGrid value)
		{
			obj.SetValue(DataGridProperty, value);
		}

		private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Writing again from inside the change callback goes through Coerce, which returns d
			// once more, so the effective value stays the host object.
			d.SetValue(DataGridProperty, d);
		}

		private static object Coerce(DependencyObject d, object baseValue)
		{
			return d;
		}

		public static readonly DependencyProperty DataGridColumnsProperty =
			DependencyProperty.RegisterAttached("DataGridColumns", typeof(IEnumerable<DataGridColumn>), typeof(DataGridBinding),
				new FrameworkPropertyMetadata(new PropertyChangedCallback(DataGridColumnsChanged), new CoerceValueCallback(DataGridColumnsCoerce)));

		public static IEnumerable<DataGridColumn> GetDataGridColumns(DependencyObject obj)
		{
			return (IEnumerable<DataGridColumn>)obj.GetValue(DataGridColumnsProperty);
		}
		public static void SetDataGridColumns(DependencyObject obj, IEnumerable<DataGridColumn> value)
		{
			obj.SetValue(DataGridColumnsProperty, value);
		}

		private static void DataGridColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// After coercion the new value can only be the grid's Columns; anything else means the
			// value bypassed DataGridColumnsCoerce.
			if (e.NewValue != ((DataGrid)d).Columns)
				throw new InvalidOperationException("datagridcolumns changed to unexpected value");

			d.SetValue(DataGridColumnsProperty, e.NewValue);
		}

		/// <summary>
		/// Null is turned into the grid's Columns, and the same collection passes through
		/// unchanged; any other value throws. d must be a DataGrid, or the cast throws
		/// InvalidCastException.
		/// </summary>
		private static object DataGridColumnsCoerce(DependencyObject d, object baseValue)
		{
			ObservableCollection<DataGridColumn> v = ((DataGrid)d).Columns;

			if (baseValue != null && baseValue != v)
				throw new InvalidOperationException("weird datagridcolumns coercing?!");

			return v;
		}
	}
}
