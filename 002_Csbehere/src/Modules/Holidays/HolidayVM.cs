/*
 * Edits one holiday record. A new holiday starts today, with its activity preselected when only
 * one activity qualifies. Saving is blocked for dates before 1753 and for a date that another
 * holiday already uses.
 */
using CSBeHereEFModel;
using Lantavex.UI.Desktop;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using LocalizedWPLabels = Csbehere.Properties.Labels;


namespace Csbehere.Modules.Holidays
{
    class HolidayVM : ItemVMBase<holiday>
    {
        /// <summary>
        /// Queried afresh on each read: activities whose holidays1 flag is set, ordered by
        /// normalordering.
        /// </summary>
        public List<activity> activities => dbctx.activities.Where(a => a.holidays1).OrderBy(a => a.normalordering).ToList();

        public override string TabTitle
        {
            get { return $"Svátek: {CurrentItem.name}"; }
        }

        protected override holiday CreateNewItem()
        {
            var ni = base.CreateNewItem();
            ni.dt = DateTime.Today;
            // Held in a local so the query behind activities runs once here rather than twice.
            var acts = activities;
            if (acts.Count == 1) ni.activity = acts.Single();
            return ni;
        }

        protected override bool Validate()
        {
            if (!base.Validate()) return false;
            if (CurrentItem.dt < new DateTime(1753, 1, 1))
            {
                MessageBox.Show($"Datum {CurrentItem.dt.ToShortDateString()} nelze zapsat do databáze");
                return false;
            }
            // An added holiday is not yet stored, so any stored holiday on the same date
            // conflicts. An existing one must exclude its own holidayid, or editing it would
            // always find itself.
            var so = dbctx.Entry(CurrentItem).State
                    == System.Data.Entity.EntityState.Added
                ? dbctx.holidays.Where(h => h.dt == CurrentItem.dt).SingleOrDefault()
                : dbctx.holidays.Where(h => h.dt == CurrentItem.dt && h.holidayid != CurrentItem.holidayid).SingleOrDefault();
            if (so is not null)
            {
                MessageBox.Show($"K datu {so.dt.ToShortDateString()} je již v databázi zadán svátek {so.name}!");
                return false;
            }
            return true;
        }
    }
}
