/*
 * Builds ready-made context buttons. One saves filter settings for the logged-in person, and one
 * exports a DataGrid to CSV. The export asks for a file and converts the grid rows into per-column
 * values through DataGridPrintUtils. It writes a header row of the column headers, then one record
 * per row.
 */
using Lantavex.UI.Desktop;
using Csbehere.Properties;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Csbehere.Utils;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CSBeHereEFPlus;
using CSBeHereEFModel;
using MilaLio;
using Lantavex.UI.Generic;
using CsvHelper.Configuration;
using CsvHelper;
using CsvHelper.TypeConversion;

namespace Csbehere.Modules {
	static class PredefinedContextButtons {

		public static ButtonData SaveFilterButton(object Settings) {
			return new() {
				Command = new RelayCommand(() => {
					using var dbctx = new CsbehereDbContext();
					// Reading .Value depends on the can-execute check, which requires a logged-in
					// person.
					FuturePersonSettings.WriteSettings(dbctx, App.LoggedPersonId.Value, Settings);
				}
				, () => App.LoggedPersonId != null ),
				Label = Labels.UlozitFiltr,
				Drawing = (Drawing)Application.Current.FindResource("DG_Save"),
				HasFeedBack = true
			};
		}
		public static ButtonData SaveCsvButton(DataGrid dg) {
			return new() {
				Action = () => WriteDataGridToCsv(dg),
				Label = "Uložit CSV",
				Drawing = (Drawing)Application.Current.FindResource("DG_Save"),
			};
		}

		private static void WriteDataGridToCsv(DataGrid dg) {
			var dlg = new Microsoft.Win32.SaveFileDialog {
				Filter = "CSV soubory (*.csv)|*.csv",
				DefaultExt = ".csv",
				AddExtension = true
			};
			if (dlg.ShowDialog() == true) {
				ColumnInfo[] cols =
					dg.Columns.Select(c=>new ColumnInfo(c)).ToArray();
				var itemsOut =
					DataGridPrintUtils.XFormEnumerable(dg.Items.Cast<object>().ToList(), cols);
				// Uses the system default encoding and the current culture, so the delimiter and
				// number formats follow the machine's settings.
				using var fWriter = new StreamWriter(dlg.FileName, false, Encoding.Default);
				using var csvWriter = new CsvWriter(fWriter, new CsvConfiguration(System.Globalization.CultureInfo.CurrentCulture), false);
				foreach (ColumnInfo ci in cols) {
					csvWriter.WriteField(ci.Header);
				}
				csvWriter.NextRecord();
				foreach (var line in itemsOut) {
					for (var i = 0; i < cols.Length; ++i) {
						// A column without a binding or without a StringFormat writes the raw
						// value.
						if (cols[i].binding?.StringFormat==null)
							csvWriter.WriteField(line.Items[i]);
						else {
							var fmt = cols[i].binding.StringFormat;
							// A format without braces is wrapped as a composite item, so "N2"
							// becomes "{0:N2}". One already containing braces, such as "{0} h", is
							// used as given.
							csvWriter.WriteField(string.Format(fmt.Contains("{") ? fmt : "{0:" + fmt + "}",line.Items[i]));
						}
					}
					csvWriter.NextRecord();
				}
			}
		}
	}
}
