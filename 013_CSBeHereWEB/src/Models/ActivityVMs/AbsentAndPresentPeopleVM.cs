/*
 * Builds the data for a page listing either present or absent people, plus a group dropdown, all
 * loaded in the constructor from one short-lived database context. People are ordered by last
 * name, kept to employed people unless onlyEmployed is false, and narrowed to one group when a
 * group id is given.
 */
using CSBeHereEFModel;
using MilaLio.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CSBeHereWEB.Models.ActivityVMs
{
    public class AbsentAndPresentPeopleVM
    {
        public enum Type
        {
            Present, Absent
        }


        public List<personstate> People { get; private set; }

        public bool OnlyEmployedChecked { get; private set; }

        public List<SelectListItem> GroupSelect { get; private set; }

        public string SelectLabel { get; private set; }

        public string SelectTitle { get; private set; }

        public AbsentAndPresentPeopleVM(int? userId, bool? onlyEmployed, int? groupId, Type type)
        {
            OnlyEmployedChecked = onlyEmployed ?? true;
            using (CsbehereDbContext dbc = new CsbehereDbContext())
            {
                // When an addin named "Skola" exists, the dropdown is labelled as a class instead
                // of a group.
                if (dbc.addins.Any(a => a.name == "Skola"))
                {
                    SelectLabel = generally.Class;
                    SelectTitle = generally.SelectClass;
                }
                else
                {
                    SelectLabel = generally.Group;
                    SelectTitle = generally.SelectGroup;
                }
                // ToList loads all groups first so the SelectListItem conversion runs in memory;
                // the item whose id equals groupId comes pre-selected, and none does when groupId
                // is null.
                GroupSelect = dbc.persongroups.ToList().ConvertAll(g => new SelectListItem() { Text = g.name, Value = g.persongroupid.ToString(), Selected = g.persongroupid == groupId});

                IQueryable<personstate> queryablePeople;
                
                if (type == Type.Present)
                {
                    queryablePeople = dbc.GetPresentPeople(userId).OrderBy(x => x.lastname).AsQueryable<personstate>();
                }
                else
                {
                    queryablePeople = dbc.GetAbsentPeople(userId).OrderBy(x => x.lastname).AsQueryable<personstate>();
                }

                if (groupId != null)
                {
                    // ToList runs the query now, before the context is disposed at the end of the
                    // using block.
                    this.People = PersonstateUtils.FilterEmployed(queryablePeople, onlyEmployed ?? true).Where(p => p.persongroupid == groupId).ToList();
                }
                else
                {
                    this.People = PersonstateUtils.FilterEmployed(queryablePeople, onlyEmployed ?? true).ToList();
                }
            }
            return;
        }
    }
}
