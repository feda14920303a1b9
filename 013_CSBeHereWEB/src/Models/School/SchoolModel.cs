/*
 * Builds the data behind school activity pages: a dropdown of category-1 activities with one
 * selected, the persons currently in an activity, the signals recorded while persons were in an
 * activity, and the choice lists for adding persons to an activity. People are always read through
 * GetVisiblePeople with a user or person id, so callers only see what that filter allows. The
 * GetActivePersons overloads use a caller-supplied context; the other methods open and dispose
 * their own.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using CSBeHereRes;
using MilaLio.Utils;

namespace CSBeHereWEB.Models.School {
	public class SchoolModel {
		public int? SelectedActivity { get; }
		public List<SelectListItem> ActivitySelect { get; }
		public SchoolModel(int? selectedActivity) {
			using (CsbehereDbContext dbctx = new CsbehereDbContext()) {
				List<activity> acts = dbctx.activities.Where(x => x.actcatid == 1).OrderBy(a => a.normalordering).ToList();
				// A selection that is null or not among the category-1 activities falls back to
				// the first by normalordering, e.g. asking for 7 when only 3 and 5 exist selects
				// 3; with no activities the selection is null and the list is empty.
				if (acts.Exists(a => a.activityid == selectedActivity))
					SelectedActivity = selectedActivity;
				else if (acts.Any())
					SelectedActivity = acts.First().activityid;
				else
					SelectedActivity = null;
				this.ActivitySelect = acts.ConvertAll(a => new SelectListItem { Text = a.name, Value = a.activityid.ToString(), Selected = ((SelectedActivity == a.activityid) ? true : false) });
			}
		}

		public static List<personstate> GetActivePersons(int? userID, int selectedActivity, CsbehereDbContext dbctx) {
			List<personstate> presentChildren = dbctx.GetVisiblePeople(userID)
				.Where(p => p.activityid == selectedActivity)
				.Include(ps => ps.person.persongroup)
				.OrderBy(x => x.person.persongroup.name).ThenBy(x => x.lastname).ToList();
			// Drops persons whose last signal is later than their fromtime, leaving only those who
			// have not signalled since entering their current state.
			presentChildren.RemoveAll(p => p.person.signals.LastOrDefault()?.signaltime > p.fromtime);
			return presentChildren;
		}
		public static List<personstate> GetActivePersons(int? userID, int[] selectedActivities, CsbehereDbContext dbctx) {
			List<personstate> presentChildren = new List<personstate>();
			// Results are concatenated in array order, so a repeated activity id adds the same
			// persons twice.
			Array.ForEach(selectedActivities, activtyid => {
				presentChildren.AddRange(GetActivePersons(userID, activtyid, dbctx));
			});
			return presentChildren;
		}

		public static List<signal> GetReadyPersonsToday(int? userID, int selectedActivity) {
			List<signal> lastSignals;
			List<personstate> presentChildren;
			using (CsbehereDbContext dbctx = new CsbehereDbContext()) {
				presentChildren = dbctx.GetVisiblePeople(userID).Where(p => p.activityid == selectedActivity).ToList();
				List<int> presentpersonids = presentChildren.Select(c => c.personid).ToList();
				// Only signals since midnight today are read, newest first.
				lastSignals = dbctx.signals
					.Where(s => s.personid.HasValue && presentpersonids.Contains(s.personid.Value) && s.signaltime >= DateTime.Today)
					.Include(s => s.person.persongroup)
					.Include(s => s.authentdevice)
					.OrderByDescending(s => s.signaltime).ToList();
			}
			// Runs in memory after the context is disposed; a signal older than its person's
			// fromtime is removed.
			lastSignals.RemoveAll(s => s.signaltime < presentChildren.Find(x => x.personid == s.personid).fromtime);
			return lastSignals;
		}
		public static List<signal> GetReadyPersonsForDay(int? userID, int selectedActivity, DateTime day) {
			// Both ends of the window are inclusive, so a signal at exactly the next midnight is
			// still counted.
			DateTime to = day.AddDays(1);
			using (CsbehereDbContext dbctx = new CsbehereDbContext()) {
				List<int> visible = dbctx.GetVisiblePeople(userID).Select(x => x.personid).ToList();
				List<signal> signals = dbctx.signals.Where(s => s.signaltime >= day && s.signaltime <= to && visible.Contains(s.personid.Value)
					&& s.person.effauthentications.Any(y => y.activityid.HasValue && y.activityid.Value == selectedActivity && y.requesttime >= day && y.requesttime <= to))
					.Include(s => s.person.persongroup)
					.Include(s => s.authentdevice)
					.OrderBy(s => s.signaltime).ToList();
				List<effauthentication> effauthentications = dbctx.effauthentications.Where(x=> x.requesttime >= day && x.requesttime <= to && visible.Contains(x.personid.Value)).OrderBy(x => x.requesttime).ToList();
				// Keeps a signal only when the person's latest authentication strictly before it
				// is for the selected activity. E.g. authentication to 2 at 8:00 and to 3 at 10:00
				// with selected 2: a 9:00 signal stays, an 11:00 signal is dropped, and a signal
				// with no earlier authentication that day is dropped.
				signals = signals.Where(x => {
					effauthentication last = effauthentications.LastOrDefault(y => y.requesttime < x.signaltime && y.personid == x.personid);
					if (last == null) return false;
					else return last.activityid == selectedActivity;
				}).ToList();
				return signals;
			}
		}

		public class AddPresentModel {
			public List<SelectListItem> PersonSelect { get; }
			public List<SelectListItem> ActivityMoveSelect { get; }
			public bool OnlyFromSelectedActivity { get; }
			public bool WithActivity { get; }
			public bool AnyActivity { get; }
			public AddPresentModel(int? personid, int? selectedActivity, bool onlyFromSelectedActivity, bool withActivity) {
				OnlyFromSelectedActivity = true;
				WithActivity = true;
				this.OnlyFromSelectedActivity = onlyFromSelectedActivity;
				this.WithActivity = withActivity;
				// AnyActivity is true only when an activity is selected, and it gates the
				// activity-based filters below.
				this.AnyActivity = selectedActivity.HasValue;
				using (CsbehereDbContext dbctx = new CsbehereDbContext()) {
					List<personstate> persons = dbctx.GetVisiblePeople(personid)
						.Include(ps => ps.person).Include(ps => ps.area)
						.OrderBy(x => x.teamid).ThenBy(x => x.persongroupid)
						.ToList();
					if (WithActivity) {
						// Keeps only persons whose stdactivities entry at index 1 is not null.
						persons = persons.Where(p => p.person.stdactivities[1] != null).ToList();
					}
					if (AnyActivity) {
						// Excludes persons already in the selected activity.
						persons = persons.Where(p => p.activityid != selectedActivity.Value).ToList();
					}
					if (OnlyFromSelectedActivity && AnyActivity) {
						// AnyActivity guarantees selectedActivity has a value here, so a person
						// with no entry at index 1 is excluded.
						persons = persons.Where(p => {
							activity stdActivity = p.person.stdactivities[1];
							if (stdActivity == null)
								return selectedActivity == null;
							else return stdActivity.activityid == selectedActivity;
						}).ToList();
					}
					var selectGroups = new List<SelectListGroup>();
					var groups = dbctx.persongroups.ToList();
					this.PersonSelect = persons.ConvertAll(a => {
						// Persons without a group are listed under "#". Groups are matched by
						// name, so two groups with the same name share one SelectListGroup.
						string groupName = "#";
						if (a.persongroupid != null)
							groupName = groups.Single(x => x.persongroupid == a.persongroupid).name;
						if (!selectGroups.Exists(x => x.Name == groupName)) {
							selectGroups.Add(new SelectListGroup() { Name = groupName });
						}
						return new SelectListItem {
							Text = a.lastname + " " + a.firstname + ((a.activity == null) ? "" : (" (" + a.activity.name + ")")),
							Value = a.personid.ToString(),
							Group = selectGroups.Single(x => x.Name == groupName)
						};
					});
					// The final order is group name, then "lastname firstname" text, replacing the
					// team and group ordering of the query.
					this.PersonSelect = this.PersonSelect.OrderBy(x => x.Group.Name).ThenBy(x => x.Text).ToList();
					List<activity> acts = dbctx.activities.Where(x => x.actcatid == 1).OrderBy(a => a.normalordering).ToList();
					// Without a selected activity every category-1 activity is a move target;
					// otherwise the selected one is left out.
					this.ActivityMoveSelect = acts.Where(x => {
						if (!AnyActivity)
							return true;
						return x.activityid != selectedActivity;
					}).Select(a => new SelectListItem {
						Text = a.name,
						Value = a.activityid.ToString()
					}).ToList();
				}
			}
		}
	}

}
