/*
 * Shows all teams sorted by name, and guards their deletion. DeleteWarning refuses deletion when a
 * selected team still has persons or defines a global team. It asks the user about links from
 * person settings sets and stores the answer in DeletePersonSettings. RemoveItemsFromDB reads that
 * answer, so it must run after DeleteWarning has set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CSBeHereEFModel;
using System.Data.Entity;
using Z.EntityFramework.Plus;
using System.Collections.ObjectModel;

namespace Csbehere.Modules.Teams
{
	public class TeamsVM : TableVMBase<team, TeamV, TeamVM>
	{
		protected override string GenericTitle { get; } = (string)Application.Current.FindResource("Label_teams");

		public TeamsVM(System.Windows.Controls.DataGrid maingrid) : base(maingrid) { }

		protected override void FillItems()
		{
			using (CsbehereDbContext ctx = new CsbehereDbContext())
			{
				// The includes load the related rows before the short-lived context is disposed,
				// because the items outlive it.
				Items = new ObservableCollection<team>(ctx.teams
					.Include(t => t.worktimerounding)
					.Include(t => t.weekschedule)
					.Include(t => t.advancedschedule)
					.Include(t => t.roles)
					.OrderBy(t => t.name));
			}
		}

		private bool? DeletePersonSettings;
		protected override bool DeleteWarning()
		{
			using (CsbehereDbContext ctx = new CsbehereDbContext())
			{
				int[] teamnrn = SelectedItemsTyped.Select(t => t.teamid).ToArray();
				// The first selected team that still has persons blocks deletion of the whole
				// selection.
				team delErrTeam = ctx.teams.FirstOrDefault(t => teamnrn.Any(tnr => tnr == t.teamid) && t.persons.Any());
				if (delErrTeam != null)
				{
					MessageBox.Show($"Milý Obi-Wane... Kategorie {delErrTeam.name}, kterou se chystáš zrušit není prázdná. Dokud tuto kategorii nevyprázdníš, nelze ji smazat :-(");
					return false;
				}
				globalteam delErrGlobalTeam = ctx.globalteams.FirstOrDefault(t => teamnrn.Any(tnr => tnr == t.teamid));
				if (delErrGlobalTeam != null)
				{
					MessageBox.Show($"Tým \"{delErrGlobalTeam.team.name}\" je použit k definici nastavení \"{delErrGlobalTeam.globalteamid}\" a nelze jej tedy smazat.");
					return false;
				}
				// Finds the person settings sets that reference any selected team. If the user
				// declines, nothing is deleted; if the user agrees, the later removal also deletes
				// those links.
				if (ctx.personsettingssets.Where(pss => pss.personsettingsteams.Any(pst => teamnrn.Any(tid => tid == pst.teamid))).ToList() is List<personsettingsset> allpers && allpers.Any())
				{
					// Narrows each set's teams to the selected ones, skipping null teams and
					// duplicates, so that only teams being deleted are named.
					var teams = allpers.SelectMany(l => l.personsettingsteams).Select(psp => psp.team).Where(t => t != null && teamnrn.Any(tid => tid == t.teamid)).Distinct().ToList();
					if (MessageBox.Show(
						$"Pozor, mazaný tým {string.Join(", ", teams.Select(i => i.name))} je uveden v seznamu {string.Join(", ", allpers.Select(pss => pss.pssetname).Distinct())} osoby {string.Join(", ", allpers.Select(pss => pss.person.firstnamelastname).Distinct())}. Opravdu smazat včetně těchto odkazů?",
						$"{Application.Current.FindResource("Label_team")} - odstranění",
						MessageBoxButton.YesNo, MessageBoxImage.Hand) != MessageBoxResult.Yes) return false;

					DeletePersonSettings = true;
				}
				else
					DeletePersonSettings = false;
			}
			// Final confirmation, which every path that was not blocked above reaches.
			return (MessageBox.Show(
				$"{Application.Current.FindResource("Label_team")} {string.Join(", ", SelectedItemsTyped.Select(i => i.name))} bude/ou nenávratně odstraněn/a, opravdu si přejete pokračovat?",
				$"{Application.Current.FindResource("Label_team")} - odstranění",
				MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes);
		}

		protected override void RemoveItemsFromDB(CsbehereDbContext ctx, List<team> items)
		{
			var deletedteamids = items.Select(i => i.teamid).ToList();
			// Reading .Value throws if DeleteWarning has not run. The Z.EntityFramework.Plus
			// Delete issues a batch delete in the database without loading the link rows, ahead of
			// the base removal of the teams.
			if (DeletePersonSettings.Value)
				ctx.personsettingsteams.Where(pst => pst.teamid.HasValue && deletedteamids.Contains(pst.teamid.Value)).Delete();
			base.RemoveItemsFromDB(ctx, items);
		}
	}
}
