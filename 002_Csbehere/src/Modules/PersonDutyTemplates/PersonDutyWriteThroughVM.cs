using CSBeHereEFModel;
using Lantavex.UI.Generic;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace Csbehere.Modules.PersonDutyTemplates
{
    /// <summary>
    /// Writes a template's hours, wages, reporting, meal tickets and schedule through to the chosen
    /// duties made from it (all chosen at first); their dates stay.
    /// </summary>
    class PersonDutyWriteThroughVM
    {
        private readonly int _templateid;
        private readonly HashSet<personduty> _chosen;

        public PersonDutyWriteThroughVM(persondutytemplate pdt)
        {
            _templateid = pdt.persondutytemplateid;
            using (var ctx = new CsbehereDbContext())
            {
                var duties = ctx.personduties.Include(pd => pd.person).Where(pd => pd.persondutytemplateid == _templateid)
                    .OrderBy(pd => pd.person.lastname).ThenBy(pd => pd.person.firstname).ToList();
                _chosen = new HashSet<personduty>(duties);
                Duties = duties.Select(pd => new ItemAndChecked<personduty>(pd, _chosen)).ToList();
            }
        }

        public List<ItemAndChecked<personduty>> Duties { get; }

        public void DoIt()
        {
            var ids = _chosen.Select(pd => pd.persondutyid).ToList();
            using (var ctx = new CsbehereDbContext())
            {
                var t = ctx.persondutytemplates.Include(x => x.weekschedule).Include(x => x.advancedschedule).Single(x => x.persondutytemplateid == _templateid);
                foreach (var pd in ctx.personduties.Include(x => x.persondutyschedules).Where(x => ids.Contains(x.persondutyid)))
                {
                    pd.weekhours = t.weekhours;
                    pd.dayhours = t.dayhours;
                    pd.hourlywage = t.hourlywage;
                    pd.fixedwage = t.fixedwage;
                    pd.reportingtype = t.reportingtype;
                    pd.mealticketafterhours = t.mealticketafterhours;
                    if (t.weekschedule is not null || t.advancedschedule is not null)
                    {
                        var psc = pd.persondutyschedules.SingleOrDefault(pds => pds.fromdate == DateTime.Today);
                        if (psc == null)
                            pd.persondutyschedules.Add(psc = new persondutyschedule { fromdate = DateTime.Today });
                        psc.weekschedule = t.weekschedule;
                        psc.advancedschedule = t.advancedschedule;
                    }
                }
                ctx.SaveChanges();
            }
        }
    }
}
