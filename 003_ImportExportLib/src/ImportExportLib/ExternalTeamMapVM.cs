using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.Base;

namespace ImportExportLib
{
    /// <summary>
    /// Maps the team (category) names of imported data that no team alias names yet to teams. Each
    /// is proposed the team of the same name, else the default team; a mapping added and saved
    /// becomes a team alias.
    /// </summary>
    public class ExternalTeamMapVM : VMBase
    {
        private readonly CsbehereDbContext ctx = new CsbehereDbContext();
        private readonly team defaultTeam;

        public ExternalTeamMapVM(HashSet<string> externalteams, team adefaultteam)
        {
            Teams = ctx.teams.OrderBy(t => t.name).ToList();
            defaultTeam = adefaultteam == null ? null : Teams.Single(t => t.teamid == adefaultteam.teamid);
            var aliased = new HashSet<string>(ctx.teamaliases.Select(ta => ta.teamalias1));
            Mapping = new ObservableCollection<TeamMapping>(externalteams.Where(n => !aliased.Contains(n)).OrderBy(n => n).Select(n => new TeamMapping
            {
                ExternalName = n,
                Team = SameNamed(n) ?? defaultTeam
            }));
        }

        public List<team> Teams { get; }

        public ObservableCollection<TeamMapping> Mapping { get; }

        public bool MappingValid => Mapping.All(m => m.Add && m.Team != null);

        private team SameNamed(string externalname) => Teams.FirstOrDefault(t => t.name == externalname);

        public void AddAll()
        {
            foreach (var m in Mapping)
            {
                m.Add = true;
            }
        }

        public void Save()
        {
            foreach (var m in Mapping.Where(m => m.Add && m.Team != null))
            {
                ctx.teamaliases.Add(new teamalias { teamalias1 = m.ExternalName, team = m.Team });
            }
            ctx.SaveChanges();
        }

        /// <summary>
        /// A name with no team of its own gets a new team made like the default (template) team:
        /// its settings, roles and activities. All the names are then added and saved.
        /// </summary>
        public void CreateAndMapAllMissingTeams()
        {
            foreach (var m in Mapping.Where(m => SameNamed(m.ExternalName) == null))
            {
                var newteam = ctx.teams.Add(new team());
                if (defaultTeam != null)
                {
                    ctx.Entry(newteam).CurrentValues.SetValues(defaultTeam);
                    newteam.teamid = 0;
                    foreach (var r in defaultTeam.roles)
                        newteam.roles.Add(r);
                    foreach (var a in defaultTeam.activities)
                        newteam.activities.Add(a);
                }
                newteam.name = m.ExternalName;
                m.Team = newteam;
            }
            AddAll();
            Save();
        }

        public class TeamMapping : VMBase
        {
            private team _team;
            private bool _add;

            public string ExternalName { get; set; }

            public team Team
            {
                get => _team;
                set => SetProperty(ref _team, value);
            }

            public bool Add
            {
                get => _add;
                set => SetProperty(ref _add, value);
            }
        }
    }
}
