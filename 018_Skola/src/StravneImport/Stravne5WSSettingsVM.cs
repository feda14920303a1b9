/*
 * View model for the settings screen of the Stravné 5 web-service import. Six ChipImportVM
 * children edit chip import settings stored on CurrentItem. The import and mapping commands share
 * one path: TryReadData validates the settings and fetches the data, ProcessTeams and
 * ProcessPersonGroups let the user confirm mappings, and only ImportPeople goes on to decode, show
 * warnings and import. A failure or cancel at any step ends the command without importing.
 */
using CommunityToolkit.Mvvm.Input;
using Csbehere.Modules;
using CSBeHereEFModel;
using CSBeHereReports.Reports;
using RalvaRel;
using static ImportExportLib.Import;
using ImportExportLib;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using Lantavex.Base;
using Lantavex.UI.Generic;
using System.Windows;
using CSBeHereReports;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

namespace Skola.StravneImport {
	partial class Stravne5WSSettingsVM : ItemVMBaseNew<Stravne5WSSettings, Stravne5WSSettingsFactory> {

		public Stravne5WSSettingsVM(Func<CsbehereDbContext, (Stravne5WSSettings i, bool c)> itemgetter) : base(itemgetter) {
			// Pulls every persidsets row into the context before the bindings below are built.
			dbctx.persidsets.Load();

			// The lambdas read CurrentItem on each call rather than capturing one instance, so
			// these child view models always edit whichever item is current.
			ChipImport1 = new ChipImportVM(() => CurrentItem.chipimport1, f => CurrentItem.chipimport1 = f);
			ChipImport2 = new ChipImportVM(() => CurrentItem.chipimport2, f => CurrentItem.chipimport2 = f);
			ChipImport3 = new ChipImportVM(() => CurrentItem.chipimport3, f => CurrentItem.chipimport3 = f);
			ChipImport1_D = new ChipImportVM(() => CurrentItem.chipimport1_D, f => CurrentItem.chipimport1_D = f);
			ChipImport2_D = new ChipImportVM(() => CurrentItem.chipimport2_D, f => CurrentItem.chipimport2_D = f);
			ChipImport3_D = new ChipImportVM(() => CurrentItem.chipimport3_D, f => CurrentItem.chipimport3_D = f);
		}

		public override string TabTitle => "Integrace Stravné 5 (webservice)";

		/// <summary>
		/// Queries the database on every read, sorted by team name.
		/// </summary>
		public IEnumerable<team> AvailableTeams => dbctx.teams.OrderBy(t => t.name).ToList();
		public static KeyValueList<ChipImportFormat, string> ChipImportFormats { get; } = new KeyValueList<ChipImportFormat, string>() {
			{ ChipImportFormat.FlipFull, "MIVEZO EM" },
			{ ChipImportFormat.Full, "MIVEZO obecný" }
		};
		/// <summary>
		/// The entry with a null key is the choice to import no nickname field.
		/// </summary>
		public static NickFieldInfo[] NickFields { get; } = new[] {
			new NickFieldInfo(null, "Neimportovat"),
			new NickFieldInfo("Email1", "Email1"),
			new NickFieldInfo("Email2", "Email2")
		};

		public ChipImportVM ChipImport1 { get; }
		public ChipImportVM ChipImport2 { get; }
		public ChipImportVM ChipImport3 { get; }
		public ChipImportVM ChipImport1_D { get; }
		public ChipImportVM ChipImport2_D { get; }
		public ChipImportVM ChipImport3_D { get; }

		/// <summary>
		/// Returns imported data or null if the import could not be completed.
		/// Information about the problem should already be displayed when this method returns
		/// </summary>
		private async Task<Stravne5WSData> TryReadData() {
			// A failed check shows the excuse text and returns null, which every caller treats as
			// "stop".
			if (!CurrentItem.SettingsOK(out var excuse)) {
				MessageBox.Show(excuse);
				return null;
			}
			return await Stravne5WSData.ReadFromWS(CurrentItem);
		}

		/// <summary>
		/// Returns true if importing data should be continued.
		/// Information about the problem should already be displayed when this method returns false
		/// </summary>
		private bool ProcessTeams(Stravne5WSData data) {
			var teamMapper = data.GetTeamMap();

			// With an empty mapping no dialog is shown and control goes straight to the validity
			// check.
			if(teamMapper.Mapping.Count > 0) {
				var dialog = new Window() {
					Content = new ExternalTeamMapV(),
					DataContext = teamMapper,
					Width = 350, Height = 350
				};

				// ShowDialog returns bool?, so a closed or cancelled dialog (false or null) ends
				// the import.
				if(dialog.ShowDialog() != true) return false;
			}

			// A mapping that is still ambiguous throws, unlike a cancel, which returns false.
			if (!teamMapper.MappingValid) throw new InvalidOperationException("team mapping could not be unambiguously resolved");
			return true;
		}

		/// <inheritdoc cref="ProcessTeams"/>
		private bool ProcessPersonGroups(Stravne5WSData data) {
			// Same flow as ProcessTeams, but for person groups and with its own dialog view.
			var teamMapper = data.GetPersongroupMap();

			if(teamMapper.Mapping.Count > 0) {
				var dialog = new Window() {
					Content = new CoursePersongroupMap(),
					DataContext = teamMapper,
					Width = 300, Height = 350
				};

				if(dialog.ShowDialog() != true) return false;
			}

			if (!teamMapper.MappingValid) throw new InvalidOperationException("Persongroup mapping could not be unambiguously resolved");
			return true;
		}

		/// <inheritdoc cref="StravneImportVM.ImportPeople"/>
		[RelayCommand]
		public async Task ImportPeople() {
			// Busy state is set again at 117 and 129, after steps that wait on the user.
			AppBusyManager.SetBusyState();

			var data = await TryReadData();
			if (data == null) return;

			if (!ProcessTeams(data)) return;
			if (!ProcessPersonGroups(data)) return;

			AppBusyManager.SetBusyState();
			// Runs before Decode so that decoding sees the looked-up values.
			data.LookupEvCislByParovaciID();
			// ToList runs Decode only once, so both the records and their warnings come from the
			// same pass.
			var imports = data.Decode().ToList();
			var iplist = imports.Select(pi=>pi.Item1).ToList();
			var theWarnings = imports.SelectMany(pi => pi.Item2).ToList();

			if (theWarnings.Any()) {
				var w = new LogReport() { Title = "Problémy s daty, přesto importovat?" };
				foreach (var cw in theWarnings) w.AddMessage(cw);
				if (new CancellableReportViewer().Execute(w) == false) return;	//is truly false when user cancels
			}

			AppBusyManager.SetBusyState();
			// Value throws if persidsetid_evcislo is null. Courses missing from the target are
			// created rather than skipped.
			var importResult = ImportExportLib.Import.ImportPeople(
				iplist,
				Stravne5WSImport.CreateImportOptions(CurrentItem),
				CurrentItem.persidsetid_evcislo.Value,
				null,
				null,
				MissingCourseHandlingStrategy.Create,
				true
			);

			// The summary is always shown. Answering Yes opens the detailed report.
			if (MessageBox.Show(importResult.Summary + "\nPřejete si zobrazit detailní zprávu o importu?", "Import osob ze systému Stravné 5 byl dokončen", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
				ReportViewDialog.Show(importResult.GenerateReport());
			}
		}

		/// <summary>
		/// Allows viewing and correcting which teams match which from external data
		/// </summary>
		[RelayCommand]
		public async Task MapTeams() {
			var data = await TryReadData();
			if (data == null) return;

			// The result is ignored here: a cancel simply ends the command, and nothing is
			// imported.
			ProcessTeams(data);
		}


		/// <summary>
		/// Allows viewing and correcting which courses match which from external data
		/// </summary>
		[RelayCommand]
		public async Task MapPersonGroups() {
			var data = await TryReadData();
			if (data == null) return;

			ProcessPersonGroups(data);
		}

		/// <summary>
		/// Key is the source field name, or null for no import, and value is its display label.
		/// </summary>
		public record NickFieldInfo(string key, string value);
	}
}
