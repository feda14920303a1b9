/*
 * Prints grid rows as a report. PrintInteractive wraps the grid columns, lets the user choose some
 * in a dialog, then finds or creates the report document and passes the rows and chosen columns to
 * InitReport. InitReport resets the viewer, adds the rows, reshaped by those columns, as data
 * source "MainDS", loads a definition built from the template and the columns, then refreshes.
 */
using Microsoft.Reporting.WinForms;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lantavex.UI.Desktop
{
	/// <summary>
	/// Interaction logic for GenericReportV.xaml
	/// </summary>
	public partial class GenericReportV : UserModule
	{
		public GenericReportV()
		{
			InitializeComponent();
		}

		public void InitReport(string basetitle, ICollectionView rows, IEnumerable<ColumnInfo> columns)
		{
			#region Setup environment
			this.Title = string.Format(DLabels.ReportTitleFormatString, basetitle);
			// Resets the viewer before adding the source and definition, as the same view can be
			// initialised again.
			this._reportViewer.Reset();

			this._reportViewer
				.LocalReport.DisplayName = basetitle;
			this._reportViewer.LocalReport.DataSources.Add(
				new ReportDataSource("MainDS", rows.Cast<object>().ToList().XFormEnumerable(columns.ToArray()))
				);
			#endregion

			this._reportViewer.LocalReport.LoadReportDefinition(
				new Reports.ReportFiller(Properties.Resources.GenericReportTemplate, columns)
				.ToStream()
				);
			this._reportViewer.RefreshReport();
		}



		/// <summary>
		/// Použít dlg pro výběr sloupců, otevřít GenericReportV a načíst do něj výsledek
		/// </summary>
		public static void PrintInteractive(string title, IEnumerable<DataGridColumn> cols, IEnumerable printitems)
		{
			var columns = cols.Select(c => new ColumnInfo(c)).ToList();

			// The report opens only when the dialog returns true; otherwise nothing is shown.
			if (new CSWatchIt.Dialogs.VyberMultiAnc.VyberMultiAnc().Execute<ColumnInfo>(DLabels.SloupceKTisku, columns, (DataTemplate)System.Windows.Application.Current.FindResource("ColumnInfoTemplate"), columns, out var selection))
			{
				var report = DocumentManager.FindOrCreateDocument_DDC<GenericReportV>();
				report.InitReport(title, CollectionViewSource.GetDefaultView(printitems), selection);
			}
		}
	}
}
