using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CSBeHereEFModel;
using Lantavex.Base;

namespace ImportExportLib
{
    /// <summary>
    /// Maps the class names of imported data to person groups. A class that a person group alias
    /// names (case aside, as Import compares them) starts mapped to that group, any other to none;
    /// a class named by aliases of two groups starts unmapped, and the mapping is then not valid.
    /// </summary>
    public class CoursePersongroupMapVM : VMBase
    {
        private readonly CsbehereDbContext ctx = new CsbehereDbContext();

        public CoursePersongroupMapVM(HashSet<string> courses)
        {
            Persongroups = new[] { new PersongroupChoice(null) }
                .Concat(ctx.persongroups.OrderBy(pg => pg.name).ToList().Select(pg => new PersongroupChoice(pg)))
                .ToList();
            var aliases = ctx.persongroupaliases.ToList().ToLookup(pga => pga.alias.ToUpper(), pga => pga.persongroupid);
            Mapping = new ObservableCollection<CourseMapping>(courses.OrderBy(c => c).Select(c =>
            {
                var groupids = aliases[c.ToUpper()].Distinct().ToList();
                return new CourseMapping
                {
                    CourseName = c,
                    Persongroup = groupids.Count == 0 ? Persongroups[0]
                        : groupids.Count == 1 ? Persongroups.Single(p => p.Persongroup?.persongroupid == groupids[0])
                        : null
                };
            }));
        }

        public List<PersongroupChoice> Persongroups { get; }

        public ObservableCollection<CourseMapping> Mapping { get; }

        public bool MappingValid => Mapping.All(m => m.Persongroup != null);

        /// <summary>
        /// A class mapped to no group gets a new group of its name; every mapped class becomes an
        /// alias of its group, so that imports resolving classes by alias find it.
        /// </summary>
        public void CreateAllMissingPersonGroups()
        {
            foreach (var m in Mapping.Where(m => m.Persongroup != null))
            {
                if (m.Persongroup.Persongroup == null)
                {
                    m.Persongroup = new PersongroupChoice(ctx.persongroups.Add(new persongroup { name = m.CourseName }));
                }
                var group = m.Persongroup.Persongroup;
                if (!group.persongroupaliases.Any(pga => pga.alias.ToUpper() == m.CourseName.ToUpper()))
                {
                    group.persongroupaliases.Add(new persongroupalias { alias = m.CourseName, persongroup = group });
                }
            }
            ctx.SaveChanges();
        }

        public class PersongroupChoice
        {
            public PersongroupChoice(persongroup apersongroup)
            {
                Persongroup = apersongroup;
            }

            public persongroup Persongroup { get; }

            public string Name => Persongroup?.name ?? "(nová skupina)";
        }

        public class CourseMapping : VMBase
        {
            private PersongroupChoice _persongroup;

            public string CourseName { get; set; }

            public PersongroupChoice Persongroup
            {
                get => _persongroup;
                set => SetProperty(ref _persongroup, value);
            }
        }
    }
}
