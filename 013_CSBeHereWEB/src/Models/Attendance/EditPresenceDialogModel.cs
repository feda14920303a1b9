/*
 * Adapts the presence-edit dialog state inherited from EditPresenceDialogAbs for an MVC view. It
 * turns the available areas, activities and duties into select lists with the current choice
 * preselected. It formats times as yyyy-MM-ddTHH:mm strings (the form HTML datetime-local values
 * use) or as display text, and writes posted values back onto that state. One constructor starts
 * from an existing concatenated presence plus an identifier; the other starts from person ids and
 * an init time that is clamped so it is never later than now.
 */
using Lantavex.Base.TimeExtension;
using Csbehere.Utils;
using MilaLio.Base;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using CSBeHereEFPlus.DAL;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Models.Reports;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using System.Web;
using System.Web.Mvc;

namespace CSBeHereWEB.Models.Attendance
{
    public class EditPresenceDialogModel : EditPresenceDialogAbs
    {
        /// <summary>
        /// An item is marked Selected only when its areaid matches the current Area; when Area is
        /// null the comparison is false for every item, so nothing is preselected.
        /// </summary>
        public IEnumerable<SelectListItem> AvailableAreasSelect => AvailableAreas.Select(x => new SelectListItem() { Text = x.name, Value = x.areaid.ToString(), Selected = Area?.areaid == x.areaid });

        public IEnumerable<SelectListItem> AvialableActivitiesSelect => AvialableActivities.Select(x => new SelectListItem() { Text = x.name, Value = x.activityid.ToString(), Selected = Activity?.activityid == x.activityid });

        public IEnumerable<SelectListItem> PersonDutiesSelect => PersonDuties.Select(x => new SelectListItem() { Text = x.name, Value = x.persondutyid.ToString(), Selected = PersonDuty?.persondutyid == x.persondutyid });

        /// <summary>
        /// Declared with new, so it hides the base member: callers reach this format only through
        /// this type, not through an EditPresenceDialogAbs reference.
        /// </summary>
        public new string OtherEndForm => OtherEnd.ToString("yyyy-MM-ddTHH:mm");

        public new string OtherBeginningForm => OtherBeginning.ToString("yyyy-MM-ddTHH:mm");

        /// <summary>
        /// Current local time, used as an upper bound for the beginning value.
        /// </summary>
        public string OtherBeginningMax => DateTime.Now.ToString("yyyy-MM-ddTHH:mm");

        /// <summary>
        /// Empty string when there is no previous authentication; the next line does the same for
        /// the next one.
        /// </summary>
        public string TimeAvailableFromString => PreviousAuthentication != null ? PreviousAuthentication.requesttime.ToString("dd. MM. yyyy HH:mm:ss") : "";
        public string TimeAvailableToString => NextAuthentication != null ? NextAuthentication.requesttime.ToString("dd. MM. yyyy HH:mm:ss") : "";

        public string Base64Identifier { get; }

        public int PersonId => _personid;

        public string InitTime { get; }

        /// <summary>
        /// Each argument left null keeps the existing value; RoundOtherTimes is set to true on
        /// every call. A non-null persondutyid must match exactly one entry in PersonDuties, or
        /// Single throws. Note changes only when the dialog is not compact.
        /// </summary>
        public void SetNewValues(int loggedpersonid, int personid, int? persondutyid, int? areaid, int? activityid, MilaLio.Modules.ValueType? presenceBegining, DateTime? from, MilaLio.Modules.ValueType? presenceEnd, DateTime? to, string note)
        {
            RoundOtherTimes = true;

            _loggedpersonid = loggedpersonid;
            _personid = personid;

            if (persondutyid != null)
            {
                PersonDuty = PersonDuties.Single(pd => pd.persondutyid == persondutyid.Value);
            }

            if (areaid != null)
            {
                if (Area == null)
                {
                    Area = new area();
                }

                // Only areaid is written. An existing Area object is changed in place, so its
                // other fields keep their old values; a newly created one leaves them at their
                // defaults. Activity below behaves the same way.
                Area.areaid = areaid.Value;
            }

            if (activityid != null)
            {
                if (Activity == null)
                {
                    Activity = new activity();
                }

                Activity.activityid = activityid.Value;
            }

            if (presenceBegining != null)
            {
                PresenceBegining = presenceBegining.Value;
            }

            if (from != null)
            {
                OtherBeginning = from.Value;
            }

            if (presenceEnd != null)
            {
                PresenceEnd = presenceEnd.Value;
            }

            if (to != null)
            {
                OtherEnd = to.Value;
            }

            if (!IsCompact)
            {
                Note = note;
            }
        }

        public EditPresenceDialogModel(string base64identifier, int? loggedPersonId, concatenatedpresence personPresence, bool fillEnd) : base(loggedPersonId, personPresence, fillEnd)
        {
            Base64Identifier = base64identifier;
        }

        /// <summary>
        /// When initTime yields no date, the current time is used. A parsed time later than now is
        /// clamped to now by Min, so the dialog never starts in the future.
        /// </summary>
        public EditPresenceDialogModel(int loggedpersonId, int personId, string initTime) : base(loggedpersonId, personId, Lantavex.Base.GenericMinMax.Min(DateTime.Now, initTime.ToDateTime() ?? DateTime.Now))
        {
            InitTime = initTime;
        }
    }
}
