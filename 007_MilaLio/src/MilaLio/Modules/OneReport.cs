/*
 * Turns per-activity time totals into one-line report texts for four reporting modes (days, hours,
 * hourly wage and fixed wage), and Sum holds one person's totals for a report. The day and hour
 * builders count Normal-mode time in half units. They compare time spent in the included presence
 * modes with the expected shift amount to find overtime or unexcused absence, and list each
 * non-Normal activity. All four builders end with the meal ticket count when it is above zero.
 */
using System.Collections.Generic;
using CSBeHereEFModel;
using System.Linq;
using System;
using Csbehere.Utils;
using Lantavex.Base;
using Csbehere.Properties;

namespace MilaLio.Modules
{
    /// <summary>
    /// Total time a person spent in one activity, together with the presences that make it up.
    /// </summary>
    public class activityandtime
    {
        internal activity activity;
        internal TimeSpan ts;
        internal List<onepresence> presences;

        internal static string GetDescriptionFor_Days(IEnumerable<activityandtime> activities, double dayhours, double shiftcount, int mealtickets) {
            // Hours are divided by the day length and truncated to half days; for example, 45 h at
            // dayhours 8 gives 5.625, times 2 is 11.25, truncated to 11, so 5.5.
            double norm = Math.Truncate(activities.Where(a => a.activity.presencemode == CSBeHereEFModel.PresenceMode.Normal).Sum(a => a.ts).TotalHours / dayhours * 2.0) / 2.0;
            // Difference between included time in half days and the expected shift count: 50 h at
            // 8 h per day gives 6, minus 5 shifts leaves 1 day of overtime, which then lowers norm
            // from 5.5 to 4.5.
            double discount = Math.Truncate(activities.Where(a => a.activity.presencemode.ToBeIncluded()).Sum(a => a.ts).TotalHours / dayhours * 2.0) / 2.0 - shiftcount;
            if (discount > 0) {
                norm -= discount;
                // Clamps so that overtime larger than normal time never yields a negative worked
                // count.
                if (norm < 0)
                    norm = 0;
            }

            var retval = string.Format(Labels.Odpracoval_0_Dni, norm);
            // Non-Normal activities are listed in name order, and each is also rounded down to
            // half days.
            foreach (var aat in activities.Where(a => a.activity.presencemode != CSBeHereEFModel.PresenceMode.Normal).OrderBy(a => a.activity.name))
            {
                retval += ", " + (Math.Truncate(aat.ts.TotalHours / dayhours * 2.0) / 2.0).ToString() + Labels.MezeraDniMezera + aat.activity.name;
                // Modes for which ReportDays holds also list their presence descriptions in
                // parentheses.
                if (aat.activity.presencemode.ReportDays())
                    retval += " (" + string.Join(", ", aat.presences.Select(p => p.description)) + ")";
            }
            // A positive difference is reported as overtime and a negative one as unexcused
            // absence with its sign dropped; zero adds nothing.
            if (discount > 0) {
                retval += ", " + string.Format(Labels._0_DniPrescas, Math.Truncate(discount * 2) / 2.0);
            }
            else if (discount < 0)
                retval += ", " + string.Format(Labels.NeomluvenaAbsence_0_Dni, Math.Truncate(-discount * 2) / 2.0);
            if (mealtickets > 0) {
                retval += ", " + Labels.Stravenky + " " + mealtickets.ToString();
            }
            return retval;
        }

        internal static string GetDescriptionFor_Hours(IEnumerable<activityandtime> activities, double shifthours, int mealtickets) {
            // Same as the day version, but works in half hours against shifthours and gives no
            // presence descriptions for non-Normal activities.
            double norm = Math.Truncate(activities.Where(a => a.activity.presencemode == CSBeHereEFModel.PresenceMode.Normal).Sum(a => a.ts).TotalHours * 2.0) / 2.0;
            double discount = Math.Truncate(activities.Where(a => a.activity.presencemode.ToBeIncluded()).Sum(a => a.ts).TotalHours * 2.0) / 2.0 - shifthours;
            if (discount > 0) {
                norm -= discount;
                if (norm < 0)
                    norm = 0;
            }

            var retval = string.Format(Labels.Odpracoval_0_Hodin, norm);
            foreach (var aat in activities.Where(a => a.activity.presencemode != CSBeHereEFModel.PresenceMode.Normal).OrderBy(a => a.activity.name))
            {
                retval += ", " + (Math.Truncate(aat.ts.TotalHours * 2.0) / 2.0).ToString() + " " + Labels.Hodin_LC + " " + aat.activity.name;
            }
            if (discount > 0) {
                retval += ", " + (Math.Truncate(discount * 2) / 2.0).ToString() + " " + Labels.HodinPrescas_LC;
            }
            else if (discount < 0)
                retval += ", " + string.Format(Labels.NeomluvenaAbsence_0_Hodin, Math.Truncate(-discount * 2) / 2.0);
            if (mealtickets > 0) {
                retval += ", " + Labels.Stravenky + " " + mealtickets.ToString();
            }
            return retval;
        }

        internal static string GetDescriptionFor_WageByHours(IEnumerable<activityandtime> activities, double hourlywage, int mealtickets) {

            // Normal-mode time is summed in ticks and truncated to whole hours, so 7 h 50 min at a
            // wage of 200 pays 7 × 200 = 1400.
            double sec = Math.Truncate(TimeSpan.FromTicks(activities.Where(a => a.activity.presencemode == CSBeHereEFModel.PresenceMode.Normal).Sum(a => a.ts.Ticks)).TotalHours);

            // The C format uses the current culture's currency symbol and decimal places.
            var retval = string.Format("{0:C}", sec * hourlywage);

            if (mealtickets > 0) {
                retval += ", " + Labels.Stravenky + " " + mealtickets.ToString();
            }
            return retval;
        }

        internal static string GetDescriptionFor_FixedWage(double fixedwage, int mealtickets) {

            var retval = string.Format("{0:C}", fixedwage);

            if (mealtickets > 0) {
                retval += ", " + Labels.Stravenky + " " + mealtickets.ToString();
            }
            return retval;
        }

    }

    public class reportitem {
        public string personname { get; set; }
        public string activityname { get; set; }
    }

    /// <summary>
    /// Read-only from outside, because the constructor only copies its arguments into the
    /// private-set properties.
    /// </summary>
    public class Sum
    {
        public int? Persondutyid { get; private set; }
        public person Person { get; private set; }
        public ReportingType Reportingtype { get; private set; }
        public decimal? Dayhours { get; private set; }
        public decimal? Hourlywage { get; private set; }
        public decimal? Fixedwage { get; private set; }
        public List<activityandtime> Activitysums { get; private set; }
        public IEnumerable<onepresence> Unauthorized { get; private set; }
        public int Mealtickets { get; private set; }

        public Sum(int? persondutyid, person person, ReportingType reportingtype, decimal? dayhours, decimal? hourlywage, decimal? fixedwage, List<activityandtime> activitysums, IEnumerable<onepresence> aunauthorizde, int mealtickets)
        {
            this.Persondutyid = persondutyid;
            this.Person = person;
            this.Reportingtype = reportingtype;
            this.Dayhours = dayhours;
            this.Hourlywage = hourlywage;
            this.Fixedwage = fixedwage;
            this.Activitysums = activitysums;
            this.Unauthorized = aunauthorizde;
            this.Mealtickets = mealtickets;
        }
    }
}
