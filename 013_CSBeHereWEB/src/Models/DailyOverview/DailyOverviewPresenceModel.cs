/*
 * Prepares the daily presence overview: a person filter read from the session, or from explicit
 * parameters, selects whom to show, and GenerateRows then builds one row per person for the chosen
 * date, plus two activity lists for the legend.
 */
using Lantavex.Base;
using Lantavex.CsAuthentication;
using Lantavex.DataAccess;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Shared;
using MilaLio;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

namespace CSBeHereWEB.Models.DailyOverview
{
    public class DailyOverviewPresenceModel
    {
        private PersonGroupByTreeModel FilterModel { get; }

        public List<activity> ShowedActivities { get; private set; }

        public List<activity> OtherActivities { get; private set; }

        public List<Extensions.PresenceVisualizer.Day> Rows { get; private set; }

        public DailyOverviewPresenceModel(HttpSessionStateBase session, bool get = true)
        {
            var userId = session.UserID();
            FilterModel = new PersonGroupByTreeModel(session, FilterDateType.Date)
            {
                EmployedAndPresentOptions = true
            };

            // Passing false skips loading stored filter state, so the parameterised constructor
            // can set its own values instead.
            if (get)
            {
                FilterModel.Get();
            }
        }

        public DailyOverviewPresenceModel(HttpSessionStateBase session, string selectDate, int treeVariant, bool? onlyEmployed, bool? onlyPresnet, params int[] persons) : this(session, false)
        {
            FilterModel.Set(selectDate, treeVariant, onlyEmployed, onlyPresnet, persons: persons);
        }

        public void GenerateRows(int userId)
        {
            using (var ctx = new CsbehereDbContext())
            {
                // Starts from the people visible to the user and keeps only those checked in the
                // tree, then applies the employed and present filters from the settings.
                var personStates = ctx.GetVisiblePeople(userId).Where(x => FilterModel.CheckBoxTree.Checked.Contains(x.personid));
                personStates = personStates.FilterEmployed(FilterModel.Settings.WebOnlyWithDuty);
                personStates = personStates.FilterPresent(FilterModel.Settings.WebOnlyPresnet);
                var persons = personStates.Select(p => p.personid).ToArray();

                // Presence is computed for the single filtered day, from its midnight to the next.
                PresenceComputer pc = new PresenceComputer(ctx, FilterModel.Date, FilterModel.Date.AddDays(1), persons, true);
                var presencies = pc.FindPresenceAndPauses();
                var holidayPresencies = pc.FindHolidayPresence();
                var visualizer = new Extensions.PresenceVisualizer(FilterModel.Date, personStates, presencies.AsEnumerable(), holidayPresencies);

                var acts = visualizer?.ShowedActivities;
                // Null activities are dropped, and one activity is kept per colour, so each legend
                // colour appears once.
                acts.RemoveAll(x => x == null);
                acts = acts.DistinctBy(x => x.color).ToList();

                var activitiesOrdered = ctx.activities.OrderBy(a => a.normalordering).ToList();
                // Every other activity stays in normal ordering, for the part of the legend not
                // used that day.
                OtherActivities = activitiesOrdered.Except(acts).ToList();
                ShowedActivities = acts;
                Rows = visualizer.Days;
            }
        }
    }
}
