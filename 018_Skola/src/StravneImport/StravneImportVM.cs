/*
 * Backs the Stravné 4 tab, where the user picks a DBF file and a default team that are kept in
 * stravnectx, then imports people from the file. stravnectx wraps the database context inherited
 * from the base view model. ImportPeople checks that the file exists, runs the library import with
 * its second argument true, and offers the detailed report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Csbehere.Modules;
using CSBeHereEFModel;
using CSBeHereReports;
using ImportExportLib.Stravne;
using Lantavex.Base;
using Lantavex.UI.Generic;
using Microsoft.Win32;

namespace Skola.StravneImport {
	/// <summary>
	/// Stravné 4: the DBF file, default team and chip format kept in the global settings, and the
	/// import that the scheduled Stravné job runs, here with the mapping dialogs.
	/// </summary>
	class StravneImportVM : DBBasedVM_WithNotifications {
		public StravneImportVM() {
			stravnectx = new StravneCtx(dbctx);
		}

		public override string TabTitle => Csbehere.Properties.Labels.IntegraceSystemuStravne4;

		public StravneCtx stravnectx { get; }

		/// <summary>
		/// ToList runs the query on every read, so newly added teams show up.
		/// </summary>
		public IEnumerable<team> AvailableTeams => dbctx.teams.OrderBy(t => t.name).ToList();

		public static KeyValueList<ChipImportFormat, string> ChipImportFormats { get; } = new KeyValueList<ChipImportFormat, string>() {
			{ ChipImportFormat.FlipFull, "MIVEZO EM" },
			{ ChipImportFormat.Full, "MIVEZO obecný" }
		};

		/// <summary>
		/// Each read of the property builds a new command.
		/// </summary>
		public RelayCommand SelectFile => new RelayCommand(() => {
			var dlg = new OpenFileDialog { CheckFileExists = true, Filter = "Soubory DBF (*.dbf)|*.dbf|Všechny soubory (*.*)|*.*" };
			if (dlg.ShowDialog() == true)
				stravnectx.DBFFile = dlg.FileName;
		});

		/// <summary>
		/// The command can run only once both a file path and a default team are set.
		/// </summary>
		public RelayCommand ImportPeopleCommand => new RelayCommand(ImportPeople, () => !String.IsNullOrEmpty(stravnectx.DBFFile) && stravnectx.DefaultTeam != null);

		public void ImportPeople() {
			if (!File.Exists(stravnectx.DBFFile)) {
				MessageBox.Show("Soubor " + stravnectx.DBFFile + " nebyl nalezen!");
				return;
			}
			var log = ImportExportLib.Stravne.StravneImport.ImportPeople(stravnectx, true);
			// A null log ends the import without any message.
			if (log != null && MessageBox.Show(log.Summary + "\nPřejete si zobrazit detailní zprávu o importu?", "Import osob byl dokončen", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				ReportViewDialog.Show(log.GenerateReport());
		}
	}
}
