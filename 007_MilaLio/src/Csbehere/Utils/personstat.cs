using CSBeHereEFModel;
using Lantavex.Base;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Csbehere.Utils
{
    /// <summary>
    /// The figures of one duty over a period (usually a month): balance, time and days per
    /// activity, the month's saved work sum (minutes) and the activity funds (hours).
    /// The month's end value carries into the next month's start when saved.
    /// </summary>
    public class personstat : BaseModel
    {
        private int? _startminutes;
        private int? _endminutes;
        private string _note;
        private readonly int _balanceminutes;
        private readonly persondutymonthworksum _worksum;

        internal personstat(enrichedcombinedpresences c, IEnumerable<computepersonshifts_Result> shifts, DateTime startdate, DateTime enddateplus1,
            List<persondutymonthworksum> worksums, List<persondutymonthactivitysum> monthactivitysums, IEnumerable<activity> fundactivities)
        {
            person = c.person;
            personduty = c.personduty;
            this.startdate = startdate;
            this.enddateplus1 = enddateplus1;

            var counted = c.presence
                .Select(p => (p, length: p.getlength(startdate, enddateplus1), day: p.from.HasValue && p.from.Value > startdate ? p.from.Value.Date : startdate.Date))
                .Where(x => x.length > TimeSpan.Zero)
                .ToList();
            var planned = shifts.Where(s => s.mindatetimefrom >= startdate && s.mindatetimefrom < enddateplus1).Sum(s => s.hours);
            balance = counted.Where(x => (x.p.activity?.presencemode ?? PresenceMode.PresenceMode).ToBeIncluded()).Sum(x => x.length) - TimeSpan.FromHours((double)planned);
            _balanceminutes = (int)balance.TotalMinutes;

            activitysums = new DefaultingDictionary<int, TimeSpan?>(null);
            activitydaycounts = new DefaultingDictionary<int, double?>(null);
            activitydays = new DefaultingDictionary<int, string>(null);
            var halfday = personduty.dayhours > 0 ? TimeSpan.FromHours((double)personduty.dayhours / 2) : TimeSpan.Zero;
            foreach (var act in counted.Where(x => x.p.activity != null).GroupBy(x => x.p.activity.activityid))
            {
                activitysums[act.Key] = act.Sum(x => x.length);
                var days = act.GroupBy(x => x.day).OrderBy(d => d.Key).ToList();
                activitydaycounts[act.Key] = days.Sum(d => d.Sum(x => x.length) < halfday ? 0.5 : 1.0);
                activitydays[act.Key] = string.Join(", ", days.Select(d => d.Key.ToString("d.M.")));
            }

            _worksum = worksums.SingleOrDefault(w => w.month == startdate);
            var prevworksum = worksums.SingleOrDefault(w => w.month == startdate.AddMonths(-1));
            nextworksum = worksums.SingleOrDefault(w => w.month == startdate.AddMonths(1));
            _startminutes = _worksum?.monthstartminutes ?? prevworksum?.monthendminutes;
            _endminutes = _worksum?.monthendminutes ?? _startminutes + _balanceminutes;
            _note = _worksum?.note;

            ActivityFundInfos = new DefaultingDictionary<int, activitysum>(null);
            foreach (var a in fundactivities)
            {
                var sums = monthactivitysums.Where(s => s.activityid == a.activityid).ToList();
                ActivityFundInfos[a.activityid] = new activitysum(a,
                    sums.SingleOrDefault(s => s.month == startdate),
                    sums.SingleOrDefault(s => s.month == startdate.AddMonths(-1)),
                    sums.SingleOrDefault(s => s.month == startdate.AddMonths(1)),
                    activitysums[a.activityid] ?? TimeSpan.Zero);
            }
        }

        public person person { get; }

        public personduty personduty { get; }

        public DateTime startdate { get; }

        public DateTime enddateplus1 { get; }

        /// <summary>
        /// Counted time (presence modes to be included) less the hours of the shifts that start in
        /// the period.
        /// </summary>
        public TimeSpan balance { get; }

        /// <summary>
        /// Year-to-date balance in minutes, set by the month overview.
        /// </summary>
        public int? AdditInfos { get; set; }

        /// <summary>
        /// Time per activity id; an activity without time looks up as null.
        /// </summary>
        public DefaultingDictionary<int, TimeSpan?> activitysums { get; }

        /// <summary>
        /// Days per activity id; a day with less than half the duty's day hours counts a half.
        /// </summary>
        public DefaultingDictionary<int, double?> activitydaycounts { get; }

        public DefaultingDictionary<int, string> activitydays { get; }

        public DefaultingDictionary<int, activitysum> ActivityFundInfos { get; }

        /// <summary>
        /// The following month's saved sum; its start takes this month's end when saved.
        /// </summary>
        public persondutymonthworksum nextworksum { get; }

        /// <summary>
        /// The month's saved start, else the previous month's saved end.
        /// </summary>
        public int? startminutes
        {
            get { return _startminutes; }
            set
            {
                var correction = saldocorrection_minutes;
                if (SetProperty(ref _startminutes, value, nameof(startminutes)))
                    saldocorrection_minutes = correction;
            }
        }

        /// <summary>
        /// The month's saved end, else start plus balance.
        /// </summary>
        public int? endminutes
        {
            get { return _endminutes; }
            set
            {
                if (SetProperty(ref _endminutes, value, nameof(endminutes)))
                    RaisePropertyChanged(nameof(saldocorrection_minutes));
            }
        }

        /// <summary>
        /// What the end differs from start plus balance; setting it moves the end.
        /// </summary>
        public int? saldocorrection_minutes
        {
            get { return _endminutes - (_startminutes ?? 0) - _balanceminutes; }
            set { endminutes = (_startminutes ?? 0) + _balanceminutes + (value ?? 0); }
        }

        public string note
        {
            get { return _note; }
            set { SetProperty(ref _note, value, nameof(note)); }
        }

        /// <summary>
        /// Writes the month's work sum (when a start is known) and the next month's start into the
        /// context, without saving it. True when anything there changed.
        /// </summary>
        public bool SaveWork(CsbehereDbContext ctx)
        {
            var changed = false;
            var dutyid = personduty.persondutyid;
            if (_startminutes != null)
            {
                var row = ctx.persondutymonthworksums.SingleOrDefault(w => w.persondutyid == dutyid && w.month == startdate);
                if (row == null)
                {
                    row = ctx.persondutymonthworksums.Add(new persondutymonthworksum { persondutyid = dutyid, month = startdate });
                    changed = true;
                }
                if (row.monthstartminutes != _startminutes.Value || row.monthendminutes != _endminutes || row.note != _note)
                {
                    row.monthstartminutes = _startminutes.Value;
                    row.monthendminutes = _endminutes;
                    row.note = _note;
                    changed = true;
                }
            }
            if (_endminutes != null && nextworksum != null)
            {
                var nextmonth = nextworksum.month;
                var next = ctx.persondutymonthworksums.Single(w => w.persondutyid == dutyid && w.month == nextmonth);
                if (next.monthstartminutes != _endminutes.Value)
                {
                    next.monthstartminutes = _endminutes.Value;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>
        /// The same as SaveWork for each activity fund, in hours.
        /// </summary>
        public void SaveActivities(CsbehereDbContext ctx)
        {
            var dutyid = personduty.persondutyid;
            foreach (var fund in ActivityFundInfos.Values)
            {
                var activityid = fund.activity.activityid;
                if (fund.StartValue != null)
                {
                    var row = ctx.persondutymonthactivitysums.SingleOrDefault(s => s.persondutyid == dutyid && s.activityid == activityid && s.month == startdate)
                        ?? ctx.persondutymonthactivitysums.Add(new persondutymonthactivitysum { persondutyid = dutyid, activityid = activityid, month = startdate });
                    row.monthstarthours = fund.StartValue.Value;
                    row.monthendhours = fund.FinalValue;
                }
                if (fund.FinalValue != null && fund.next != null)
                {
                    var nextmonth = fund.next.month;
                    ctx.persondutymonthactivitysums.Single(s => s.persondutyid == dutyid && s.activityid == activityid && s.month == nextmonth).monthstarthours = fund.FinalValue.Value;
                }
            }
        }

        public bool SomeActivityChanged() => ActivityFundInfos.Values.Any(f => f.changed);

        /// <summary>
        /// Funds with an end value but neither a start nor a following saved month to take it.
        /// </summary>
        public IEnumerable<string> UnsavableActivities() =>
            ActivityFundInfos.Values.Where(f => f.StartValue == null && f.FinalValue != null && f.next == null)
                .Select(f => f.activity.name + ": chybí počáteční stav");

        /// <summary>
        /// One activity fund of the duty in the month, in hours: start, used, correction, final
        /// (final = start - used + correction).
        /// </summary>
        public class activitysum : BaseModel
        {
            private decimal? _startvalue;
            private decimal? _finalvalue;
            private readonly persondutymonthactivitysum _stored;
            private readonly bool _carried;

            internal activitysum(activity activity, persondutymonthactivitysum stored, persondutymonthactivitysum prev, persondutymonthactivitysum next, TimeSpan used)
            {
                this.activity = activity;
                _stored = stored;
                this.next = next;
                _carried = prev?.monthendhours != null;
                UsedValue = Math.Round((decimal)used.TotalHours, 2);
                _startvalue = stored?.monthstarthours ?? prev?.monthendhours;
                _finalvalue = stored?.monthendhours ?? _startvalue - UsedValue;
            }

            internal activity activity { get; }

            internal persondutymonthactivitysum next { get; }

            internal bool changed { get; private set; }

            public decimal? StartValue
            {
                get { return _startvalue; }
                set
                {
                    var correction = Correction;
                    if (SetProperty(ref _startvalue, value, nameof(StartValue)))
                    {
                        changed = true;
                        Correction = correction;
                        RaisePropertyChanged(nameof(CorrectionReadOnly));
                        RaisePropertyChanged(nameof(StateText));
                    }
                }
            }

            public bool StartValueReadOnly => _carried;

            public string StartValueToolTip =>
                _carried ? "Převedeno z konce minulého měsíce" : _stored != null ? "Uložený počáteční stav" : "Zadejte počáteční stav";

            public decimal UsedValue { get; }

            public decimal? Correction
            {
                get { return _finalvalue - (_startvalue - UsedValue); }
                set { FinalValue = _startvalue - UsedValue + (value ?? 0); }
            }

            public bool CorrectionReadOnly => _startvalue == null;

            public decimal? FinalValue
            {
                get { return _finalvalue; }
                set
                {
                    if (SetProperty(ref _finalvalue, value, nameof(FinalValue)))
                    {
                        changed = true;
                        RaisePropertyChanged(nameof(Correction));
                        RaisePropertyChanged(nameof(StateText));
                    }
                }
            }

            public bool FinalValueReadOnly => false;

            public string FinalValueToolTip => _stored?.monthendhours != null ? "Uložený konečný stav" : "Počáteční stav - čerpáno + korekce";

            public string StateText =>
                _startvalue == null ? "Chybí počáteční stav"
                : !changed && _stored?.monthendhours != null ? "Uloženo"
                : "Neuloženo";

            public string StateTextToolTip => next != null ? "Následující měsíc je uložen, jeho počáteční stav se uložením přepíše" : null;
        }
    }
}
