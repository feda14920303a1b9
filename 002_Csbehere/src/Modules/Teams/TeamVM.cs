/*
 * Edits one team on top of the base item view model, which supplies dbctx and CurrentItem. It adds
 * lazily built checklists of people, roles and activities, lookup lists for roundings and
 * schedules, and hints about members without a group. Saving requires a name and a rounding, and a
 * successful save resets the checklists' change flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using Lantavex.UI.Generic;
using CSBeHereEFModel;

namespace Csbehere.Modules.Teams
{
	public class TeamVM : ItemVMBase<team>
	{
		#region Komba
		ItemsAndChecked<person> _teamPeople;
		ItemsAndChecked<role> _teamRole;
		ItemsAndChecked<activity> _teamActivities;
		RelayCommand<ItemAndChecked<person>> _addPerson;
		#endregion
		#region Properties
		public System.Collections.Generic.ICollection<worktimerounding> AllWorktimeRoundings { get { return dbctx.worktimeroundings.Local; } }
		public IEnumerable<weekschedule> AllWeekSchedules { get { return dbctx.weekschedules.Local.OrderBy(ws => ws.name); } }
		public System.Collections.Generic.ICollection<advancedschedule> AllAdvancedSchedules { get { return dbctx.advancedschedules.Local; } }
		public ItemsAndChecked<person> TeamPeople
		{
			get
			{
				if (_teamPeople == null)
				{
					// Built on first read from every person in the context, with the team's
					// members as the checked set. Later reads reuse this instance, so it reflects
					// the database as it was when first read.
					_teamPeople = new ItemsAndChecked<person>(dbctx.persons.ToList(), CurrentItem.persons);
				}
				return _teamPeople;
			}
		}
		public ItemsAndChecked<role> TeamRole
		{
			get
			{
				if (_teamRole == null)
				{
					_teamRole = new ItemsAndChecked<role>(dbctx.roles.OrderBy(r=>r.name).ToList(), CurrentItem.roles);
				}
				return _teamRole;
			}
		}
		public ItemsAndChecked<activity> TeamActivities
		{
			get
			{
				if (_teamActivities == null)
				{
					_teamActivities = new ItemsAndChecked<activity>(dbctx.activities.OrderBy(a=>a.normalordering).ToList(), CurrentItem.activities);
				}
				return _teamActivities;
			}
		}

		public RelayCommand<ItemAndChecked<person>> AddPerson
		{
			get
			{
				if (_addPerson == null)
				{
					// Only marks the given entry as checked; it does not change CurrentItem
					// itself.
					_addPerson = new RelayCommand<ItemAndChecked<person>>(o => o.Checked = true);
				}
				return _addPerson;
			}
		}

		public bool CanMakeGroupRequired
		{
			// True when grouping is already required or no member lacks a person group, so a team
			// with no members also yields true.
			get => CurrentItem.requiresgroup || (!CurrentItem.persons.Any(p => !p.persongroupid.HasValue));
		}
		public string MembersMissingGroup
		{
			get
			{
				string res = "";
				// Lists at most two members without a group, using the nick when the full name is
				// blank. For example, members A, B, C and D without groups give "(A, B a 2
				// další)", and no such members give an empty string.
				res += string.Join(", ", CurrentItem.persons.Where(p => p.persongroupid == null).Take(2).Select(p => String.IsNullOrWhiteSpace(p.firstnamelastname) ? p.nick : p.firstnamelastname));

				var cnt = CurrentItem.persons.Where(p => p.persongroupid == null).Skip(2).Count();
				if (cnt > 0) res += $" a {cnt} další";
				return res == "" ? "" : $"({res})";
			}
		}
		#endregion
		public TeamVM() : base()
		{
			// These loads fill the Local collections that the lookup properties return; without
			// them those collections would hold only entities that are already tracked.
			dbctx.worktimeroundings.Load();
			dbctx.weekschedules.Load();
			dbctx.advancedschedules.Load();
		}

		protected override team CreateNewItem()
		{
			var item = base.CreateNewItem();
			// New teams start on the constant shift model, so no schedule id applies, and they are
			// shown in the dashboard.
			item.teamshiftmodelid = TeamShiftModel.Constant;
			item.showindashboard = true;
			return item;
		}

		#region Overloads
		public override string TabTitle { get => $"{Application.Current.FindResource("Label_team")}: {CurrentItem.name}"; }

		protected override bool Validate()
		{
			if (!base.Validate()) return false;

			if (String.IsNullOrWhiteSpace(CurrentItem.name))
			{
				MessageBox.Show($"Pole Název je povinné.");
				return false;
			}
			if (CurrentItem.worktimerounding == null)
			{
				MessageBox.Show($"Pole Zaokrouhlování pracovní doby je povinné.");
				return false;
			}
			return true;
		}

		protected override bool Save()
		{
			if (base.Save())
			{
				// Reading these properties builds any checklist that has not been opened yet. Each
				// flag is then reset so that the saved state counts as unchanged.
				this.TeamActivities.ItemChangedFlag = false;
				this.TeamRole.ItemChangedFlag = false;
				this.TeamPeople.ItemChangedFlag = false;
				return true;
			}
			else return false;
		}

		protected override void CurrentItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps only the schedule id that the chosen model uses: constant clears both ids,
			// weekly clears the advanced one, and advanced clears the weekly one. Zero or any
			// unknown value throws.
			if (e.PropertyName == "teamshiftmodelid")
				switch (CurrentItem.teamshiftmodelid)
				{
					case 0: throw new Exception("bad team shift model");
					case TeamShiftModel.Constant: {
							CurrentItem.weekscheduleid = null;
							CurrentItem.advancedscheduleid = null;
							break;
						}
					case TeamShiftModel.Weekly: {
							CurrentItem.advancedscheduleid = null;
							break;
						}
					case TeamShiftModel.Advanced: {
							CurrentItem.weekscheduleid = null;
							break;
						}
					default: throw new Exception("bad teamshiftmodel");
				};
		}
		#endregion
	}
}
