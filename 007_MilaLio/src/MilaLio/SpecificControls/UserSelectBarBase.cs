/*
 * Backs a bar for picking one person. Teams and PersonGroups list the choices, each headed by an
 * item whose team or group is null and stands for all. Persons filters the people the logged
 * person may see by the selected team and group. Every read of these lists queries a new database
 * context and materializes the result before that context is disposed, so a change to the two
 * selection fields shows up on the next read of Persons.
 */
using System.Collections.Generic;
using System.Linq;
using CSBeHereEFModel;
using Csbehere.Properties;

namespace MilaLio.SpecificControls
{
    /// <summary>
    /// Choice of one person through a team and a group; a null team or group means all of them.
    /// </summary>
    public abstract class UserSelectBarBase
    {
        public class PersonGroupItem
        {
            public string pgname { get; set; }
            public persongroup persongroup { get; set; }
        }

        public class TeamItem
        {
            public string teamname { get; set; }
            public team team { get; set; }
        }

        protected team _selectedTeam;
        protected persongroup _selectedPersonGroup;

        public int? LoggedPersonId { get; }

        /// <summary>
        /// Persons reads the selection through this getter, so an override changes what Persons
        /// filters by.
        /// </summary>
        public virtual team SelectedTeam { get => _selectedTeam; set => _selectedTeam = value; }

        public virtual persongroup SelectedPersonGroup { get => _selectedPersonGroup; set => _selectedPersonGroup = value; }

        protected UserSelectBarBase(int? loggedPersonId)
        {
            LoggedPersonId = loggedPersonId;
        }

        /// <summary>
        /// The people the logged person may see, of the chosen team and group, by last and first name.
        /// </summary>
        public IEnumerable<person> Persons
        {
            get
            {
                // A null team or group gives a null id here, which drops that condition from the
                // filter below.
                var teamid = SelectedTeam?.teamid;
                var groupid = SelectedPersonGroup?.persongroupid;
                using (var ctx = new CsbehereDbContext())
                {
                    return ctx.GetVisiblePersons(LoggedPersonId)
                        .Where(p => (teamid == null || p.teamid == teamid) && (groupid == null || p.persongroupid == groupid))
                        .OrderBy(p => p.lastname).ThenBy(p => p.firstname).ToList();
                }
            }
        }

        public IEnumerable<PersonGroupItem> PersonGroups
        {
            get
            {
                using (var ctx = new CsbehereDbContext())
                {
                    // The leading item carries a null persongroup, which Persons reads as all
                    // groups. The groups are fetched in name order, and the items are then built
                    // in memory.
                    return new[] { new PersonGroupItem { pgname = Labels.Vsechny } }
                        .Concat(ctx.persongroups.OrderBy(g => g.name).ToList().Select(g => new PersonGroupItem { pgname = g.name, persongroup = g })).ToList();
                }
            }
        }

        public IEnumerable<TeamItem> Teams
        {
            get
            {
                using (var ctx = new CsbehereDbContext())
                {
                    return new[] { new TeamItem { teamname = Labels.Vsechny } }
                        .Concat(ctx.teams.OrderBy(t => t.name).ToList().Select(t => new TeamItem { teamname = t.name, team = t })).ToList();
                }
            }
        }
    }
}
