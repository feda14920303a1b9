/*
 * Backs a dialog that edits an existing presence or enters a new one for a person. A constructor
 * loads context through initContextData: the nearest authentications before and after the edited
 * span, the areas and activities the logged person may pick, and the person's duties. It then
 * preselects values and the beginning and end modes. Property setters call NotifyErrorsChanged, so
 * bindings re-read CanConfirm and ErrorMessage, which re-run GetErrors each time. Save turns the
 * chosen modes into concrete times and writes them through setpresence in one context, splitting
 * off leftover parts of the original span when editing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lantavex.Base;
using Csbehere.Utils;
using CSBeHereEFModel;

namespace MilaLio.Modules
{
    public abstract class EditPresenceDialogAbs : VMBase
    {
        /// <summary>
        /// These are the explicit times used when PresenceBegining or PresenceEnd is Custom;
        /// FiltrButtonOk and Save read them only in that mode.
        /// </summary>
        protected DateTime _otherBeginning, _otherEnd;

        private IEnumerable<activity> _activities;
        private IEnumerable<area> _areas;
        private IEnumerable<personduty> _personduties;
        protected area _area;
        protected activity _activity;
        protected int? _loggedpersonid;
        protected int _personid;
        /// <summary>
        /// It is F when editing an existing presence and N when creating one; Save passes it to
        /// every setpresence call, and only F writes leftover pieces of the original span.
        /// </summary>
        private readonly WorkTimeChangeType _wtctype;
        /// <summary>
        /// These are the bounds of the presence being edited, and a null _originalto means it was
        /// still open; Save uses them to rewrite the parts the new span no longer covers.
        /// </summary>
        private readonly DateTime _originalfrom;
        private readonly DateTime? _originalto;
        private readonly int? _originalstartauthid;
        private readonly string _innerauthenticationids;
        protected ValueType _presenceBegining, _presenceEnd;
        protected string _note;

        /// <summary>
        /// Subtracts the millisecond component, so 10:15:30.250 becomes 10:15:30.000; ticks finer
        /// than a millisecond are left as they are.
        /// </summary>
        private static DateTime DeleteMilliseconds(DateTime d) => d.AddMilliseconds(-d.Millisecond);

        /// <summary>
        /// When true, the OtherBeginning and OtherEnd setters trim milliseconds before storing; the
        /// getter is private, so only those setters read it.
        /// </summary>
        protected bool RoundOtherTimes { private get; set; }

        public DateTime OtherBeginning
        {
            get => _otherBeginning;
            set
            {
                // Errors are re-announced only in Custom mode, because validation reads
                // OtherBeginning only then; SetProperty returns false for an unchanged value,
                // which skips the notification.
                if (SetProperty(ref _otherBeginning, RoundOtherTimes ? DeleteMilliseconds(value) : value) && PresenceBegining == ValueType.Custom)
                    NotifyErrorsChanged();
            }
        }

        public DateTime OtherEnd
        {
            get => _otherEnd;
            set
            {
                if (SetProperty(ref _otherEnd, RoundOtherTimes ? DeleteMilliseconds(value) : value) && PresenceEnd == ValueType.Custom)
                    NotifyErrorsChanged();
            }
        }

        public IEnumerable<activity> AvialableActivities
        {
            get
            {
                return _activities;
            }
            private set { SetProperty(ref _activities, value); }
        }

        public IEnumerable<area> AvailableAreas
        {
            get { return _areas; }
            private set { SetProperty(ref _areas, value); }
        }

        public IEnumerable<personduty> PersonDuties
        {
            get { return _personduties; }
            set { SetProperty(ref _personduties, value); }
        }

        public personduty PersonDuty { get; set; }

        public area Area
        {
            get { return _area; }
            set
            {
                if (SetProperty(ref _area, value))
                    NotifyErrorsChanged();
            }
        }

        /// <summary>
        /// False when initContextData left either list empty, which also happens when the
        /// preselected area or activity was not among the allowed ones; GetErrors then reports it
        /// first.
        /// </summary>
        public bool CanEdit => AvailableAreas.Any() && AvialableActivities.Any();

        public activity Activity
        {
            get { return _activity; }
            set
            {
                if (SetProperty(ref _activity, value))
                    NotifyErrorsChanged();
            }
        }

        public ValueType PresenceBegining
        {
            get
            {
                return _presenceBegining;
            }
            set
            {
                if (SetProperty(ref _presenceBegining, value))
                    NotifyErrorsChanged();
            }
        }

        public ValueType PresenceEnd
        {
            get
            {
                return _presenceEnd;
            }
            set
            {
                if (SetProperty(ref _presenceEnd, value))
                    NotifyErrorsChanged();
            }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                SetProperty(ref _note, value);
            }
        }
        
        public bool CanEditNote { get; }

        public effauthentication PreviousAuthentication { get; private set; }

        public effauthentication NextAuthentication { get; private set; }

        public bool IsCompact { get; }

        /// <summary>
        /// Yields one message per failed rule; as an iterator it is evaluated afresh on every read
        /// of ErrorMessage or CanConfirm, so it reflects the current property values.
        /// </summary>
        private IEnumerable<string> GetErrors()
        {
            if (!CanEdit)
                yield return "Není k dispozici žádná vhodná aktivia nebo oblast";
            if (Activity == null)
                yield return "Pole Aktivita je povinné";
            if (Area == null)
                yield return "Pole Oblast je povinné";
            if (!FiltrButtonOk)
                yield return "Nelze vložit prezenci nulové délky";
        }
        
        /// <summary>
        /// Called by setters whose values feed GetErrors, so views bound to the derived CanConfirm
        /// and ErrorMessage refresh, since those properties have no setters of their own to raise
        /// the change.
        /// </summary>
        protected void NotifyErrorsChanged()
        {
            RaisePropertyChanged(nameof(CanConfirm));
            RaisePropertyChanged(nameof(ErrorMessage));
        }

        public string ErrorMessage => string.Join(Environment.NewLine, GetErrors());

        public bool CanConfirm => !GetErrors().Any();

        /// <summary>
        /// Meant to be called when CanConfirm is true; the area and activity checks repeat two of
        /// its rules as hard failures.
        /// </summary>
        public void Save()
        {
            if (Area == null)
                throw new InvalidOperationException("Saving without area");

            if (Activity == null)
                throw new InvalidOperationException("Saving without activity");

            DateTime dtbeginning;
            // Beginning has no UnsetValue case, so a presence must start at a definite time;
            // Nearest uses the last authentication before the edited span.
            switch (_presenceBegining)
            {
                case ValueType.Now:
                    dtbeginning = DateTime.Now;
                    break;
                case ValueType.Nearest:
                    dtbeginning = PreviousAuthentication.requesttime;
                    break;
                case ValueType.Custom:
                    dtbeginning = OtherBeginning;
                    break;
                default:
                    throw new Exception("unexpected beginning type");
            }

            DateTime? dend;
            // UnsetValue leaves the presence open by passing a null end.
            switch (_presenceEnd)
            {
                case ValueType.UnsetValue:
                    dend = null;
                    break;
                case ValueType.Now:
                    dend = DateTime.Now;
                    break;
                case ValueType.Nearest:
                    dend = NextAuthentication.requesttime;
                    break;
                case ValueType.Custom:
                    dend = OtherEnd;
                    break;
                default:
                    throw new Exception("unexpected end type");
            }
            using (CsbehereDbContext cx = new())
            {
                try
                {
                    // Writes the new span with the chosen duty, area and activity; when PersonDuty
                    // is null, a null duty id is passed.
                    cx.setpresence(_loggedpersonid, _personid, PersonDuty?.persondutyid, Area.areaid, Activity.activityid, dtbeginning, dend, (short)_wtctype, _note);

                    // When editing, parts of the original span outside the new one are written
                    // again with no duty, area, activity or note. Example: an original of 8:00 to
                    // 16:00 edited to 9:00 to 15:00 gives the new 9:00 to 15:00 plus 8:00 to 9:00
                    // and 15:00 to 16:00.
                    if (_wtctype == WorkTimeChangeType.F)
                    {
                        if (dtbeginning > _originalfrom)
                            cx.setpresence(_loggedpersonid, _personid, null, null, null, _originalfrom, !_originalto.HasValue || dtbeginning < _originalto.Value ? dtbeginning : _originalto, (short)_wtctype, null);

                        if (dend != null)
                        {
                            // A late piece is needed only if the original ran past the new end or
                            // was open; it starts at the new end but not before the original
                            // beginning, and an open original keeps it open.
                            if (_originalto == null || _originalto.Value > dend.Value)
                                cx.setpresence(_loggedpersonid, _personid, null, null, null, dend.Value > _originalfrom ? dend.Value : _originalfrom, _originalto, (short)_wtctype, null);
                        }
                    }
                }
                catch (Exception e)
                when (PresenceAlreadyAuthorizedException.IsExceptionAlreadyAuthorizedException(e))
                {
                    // Only exceptions whose chain carries the already-authorized database error
                    // are rewrapped, with the original kept as the inner exception; all others
                    // propagate unchanged.
                    throw new PresenceAlreadyAuthorizedException(e.Message, e);
                }
            }
        }

        /// <summary>
        /// Edit constructor: takes the bounds, note and context from an existing presence and works
        /// in F mode. With fillEnd it closes an open presence at the current time and sets
        /// IsCompact.
        /// </summary>
        protected EditPresenceDialogAbs(int? loggedPersonId, concatenatedpresence personPresence, bool fillEnd)
        {
            _loggedpersonid = loggedPersonId;
            _personid = personPresence.personid;
            DateTime? originalfrom = personPresence.originalfrom;
            if (!originalfrom.HasValue)
            {
                throw new ArgumentException("attempt to edit presence with empty start datetime?! :-O");
            }
            _originalfrom = originalfrom.GetValueOrDefault();
            _originalto = personPresence.originalto;
            _originalstartauthid = personPresence.GetstartauthenticationidForEditing();
            // Stores the inner authentication ids as a comma-separated list, for example 12,15,20.
            _innerauthenticationids = String.Join<int>(",", personPresence.GetinnerauthenticationidsForEditing());
            _wtctype = WorkTimeChangeType.F;
            Note = personPresence.note;
            // A presence whose note cannot be edited aborts construction; otherwise CanEditNote is
            // set to true.
            if (!personPresence.CanEditNote)
                throw new ApplicationException("presence without editable note?! wtf?");

            CanEditNote = true;
            // Searches for neighbours outside the edited span; an open presence uses the current
            // time as its upper bound.
            initContextData(personPresence.isauthorized, personPresence.areaid, personPresence.getoriginalactivity()?.activityid, personPresence.personduty?.persondutyid, personPresence.originalfrom.Value, personPresence.originalto ?? DateTime.Now);

            OtherBeginning = personPresence.originalfrom.Value;
            OtherEnd = personPresence.originalto ?? DateTime.Now;
            PresenceBegining = ValueType.Custom;
            if (fillEnd)
            {
                if(personPresence.to != null)
                {
                    throw new InvalidOperationException("attempt to close already closed presence!");
                }
                PresenceEnd = ValueType.Now;
                IsCompact = true;
            }
            else
            {
                // Without fillEnd, an open presence stays open and a closed one shows its stored
                // end as a custom time.
                PresenceEnd = personPresence.to == null ? ValueType.UnsetValue : ValueType.Custom;
            }
        }

        // cannot be used as default constructor, because in whole, it would ask very complex expression
        protected EditPresenceDialogAbs(int? loggedPersonId, int personid, [SuppressMessage("", "VSTHRD103")] DateTime currentDateTime)
        {
            // New-presence constructor: trims milliseconds so both custom times start on a whole
            // second, and fails if the trim did not zero them.
            DateTime ct = DeleteMilliseconds(currentDateTime);
            if (ct.Millisecond != 0)
            {
                throw new Exception("creating time without milliseconds failed");
            }

            _loggedpersonid = loggedPersonId;
            _personid = personid;
            _originalstartauthid = null;
            _innerauthenticationids = "";
            _wtctype = WorkTimeChangeType.N;
            Note = "";
            CanEditNote = true;
            // Uses the same instant for both bounds, so PreviousAuthentication is the latest
            // authentication before it and NextAuthentication the earliest after it.
            initContextData(false, null, null, null, ct, ct);
            OtherBeginning = ct;
            OtherEnd = ct;
            // Each side snaps to the neighbouring authentication when one exists, and otherwise to
            // the custom time ct.
            PresenceBegining = PreviousAuthentication == null ? ValueType.Custom : ValueType.Nearest;
            PresenceEnd = NextAuthentication == null ? ValueType.Custom : ValueType.Nearest;
        }

        /// <summary>
        /// Must run before the preselection setters, since it fills the lists they validate against
        /// and the neighbouring authentications that Nearest mode reads. Both neighbour searches
        /// use strict comparisons, so an authentication exactly at a bound is not found.
        /// </summary>
        protected void initContextData(bool isauthorized, int? areaid, int? activityid, int? persondutyid, DateTime nearestauthbefore, DateTime nearestauthafter)
        {
            using (CsbehereDbContext cx = new())
            {
                PreviousAuthentication = cx.effauthentications.Where(pir => pir.personid == _personid && pir.requesttime < nearestauthbefore).OrderByDescending(pir => pir.requesttime).FirstOrDefault();
                NextAuthentication = cx.effauthentications.Where(pir => pir.personid == _personid && pir.requesttime > nearestauthafter).OrderBy(pir => pir.requesttime).FirstOrDefault();

                // Area choices are all areas for someone allowed to change this person's presence,
                // the logged person's own areas when editing their own unauthorized presence with
                // permission to do so, and otherwise none.
                bool canChangeOthers = cx.CanPersonChangePassPresenceOfOtherPerson(_loggedpersonid, _personid);
                if (canChangeOthers)
                {
                    AvailableAreas = cx.areas.ToList();
                }
                else if (!isauthorized && _personid == _loggedpersonid && cx.persons.Find(_loggedpersonid).caneditownpresence)
                {
                    AvailableAreas = cx.persons.Find(_loggedpersonid).allareas(cx).ToList();
                }
                else
                {
                    AvailableAreas = Enumerable.Empty<area>();
                }

                if (!areaid.HasValue)
                {
                    Area = null;
                }
                else
                {
                    // SingleOrDefault throws if two areas share the id. A preset area outside the
                    // allowed list empties the list, which makes CanEdit false and blocks
                    // confirming.
                    Area = AvailableAreas.SingleOrDefault(a => a.areaid == areaid);

                    if (Area is null)
                    {
                        AvailableAreas = Enumerable.Empty<area>();
                    }
                }

                // Activity choices mirror the areas: every activity marked passpresence for a
                // privileged editor, and otherwise only those linked to the logged person rather
                // than the edited one, both ordered by normalordering.
                if (canChangeOthers)
                {
                    AvialableActivities = cx.activities
                        .Where(a => a.passpresence == true)
                        .OrderBy(a => a.normalordering)
                        .ToList();
                }
                else
                {
                    AvialableActivities = cx.person_allactivities
                        .Where(paa => paa.personid == _loggedpersonid)
                        .Join(cx.activities,
                              paa => paa.activityid,
                              a => a.activityid,
                              (paa, a) => new { paa, a })
                        .Where(pa => pa.a.passpresence == true)
                        .OrderBy(pa => pa.a.normalordering)
                        .Select(pa => pa.a)
                        .ToList();
                }

                if (!activityid.HasValue)
                {
                    Activity = null;
                }
                else
                {
                    Activity = AvialableActivities.SingleOrDefault(a => a.activityid == activityid);

                    if (Activity is null)
                    {
                        AvialableActivities = Enumerable.Empty<activity>();
                    }
                }

                // ziskavat jen aktivni pracovni pomery / asistenty jednotlivych lidi muzeme z casti i pri editaci presence
                PersonDuties = cx.personduties.Where(pd => (pd.personid == _personid) && (pd.fromdate <= DateTime.Today) && (!pd.todate.HasValue || (pd.todate >= DateTime.Today)) || (pd.persondutyid == persondutyid)).ToList();

                // PersonDuties holds duties active today plus the preset duty even if it has
                // expired, since && binds tighter than ||. A preset id picks its duty; otherwise a
                // single listed duty is chosen automatically, and with several none is picked.
                if (persondutyid.HasValue)
                    PersonDuty = PersonDuties.SingleOrDefault(pd => pd.persondutyid == persondutyid);

                if (PersonDuty == null && PersonDuties.Count() == 1)
                    PersonDuty = PersonDuties.Single();
            }
        }

        /// <summary>
        /// Rejects empty or reversed spans: it is true when the resolved end is after the
        /// beginning, or when the end is open or Now, and a Now beginning is accepted only with an
        /// open end. Example: Custom 8:00 to Custom 8:00 fails, and GetErrors reports the
        /// zero-length message.
        /// </summary>
        bool FiltrButtonOk
        {
            get
            {
                DateTime dtbeginning;
                switch (PresenceBegining)
                {
                    case ValueType.Now:
                        return PresenceEnd == ValueType.UnsetValue;
                    case ValueType.Nearest:
                        dtbeginning = PreviousAuthentication.requesttime;
                        break;
                    case ValueType.Custom:
                        dtbeginning = OtherBeginning;
                        break;
                    default:
                        throw new Exception("Neocekavana hodnota PresenceBeginning");
                }

                DateTime dtend;
                switch (PresenceEnd)
                {
                    case ValueType.UnsetValue:
                        return true;
                    case ValueType.Now:
                        return true;
                    case ValueType.Nearest:
                        dtend = NextAuthentication.requesttime;
                        break;
                    case ValueType.Custom:
                        dtend = OtherEnd;
                        break;
                    default:
                        throw new Exception("Neocekavana hodnota PresenceEnd");
                }
                return dtend > dtbeginning;
            }
        }
    }
}
