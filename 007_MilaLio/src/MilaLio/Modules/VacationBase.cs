using CSBeHereEFModel;
using MilaLio.Const;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MilaLio.Modules
{
    /// <summary>
    /// A vacation added through VacationBase.ShowAddDialog; saved with its context.
    /// </summary>
    public class vacationex
    {
        public vacationex(vacation vacation)
        {
            this.vacation = vacation;
        }

        public vacation vacation { get; }
    }

    /// <summary>
    /// The dialog of a person's vacation (block presence): a whole day, a half day or more days
    /// under one of the duties running then. The dialog's values go into the vacation, new or
    /// edited, in the context, which the caller saves.
    /// </summary>
    public abstract class VacationBase
    {
        protected VacationType vtype;
        protected person editedPerson;
        /// <summary>
        /// The edited vacation, or a new one (vacationid 0) to be added.
        /// </summary>
        protected vacation originalVacation;
        protected CsbehereDbContext _ctx;
        /// <summary>
        /// The dialog's time overlaps another vacation of the person.
        /// </summary>
        protected bool _isOverlapping;

        public int? LoggedPersonId { get; set; }
        public IEnumerable<activity> Activities { get; private set; }
        public activity Activity { get; set; }
        public IEnumerable<personduty> PersonDuties { get; private set; }
        public personduty PersonDuty { get; set; }
        public DayPart Fraction { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateTo { get; set; }
        public string Note { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Start and end as fractions of the first and the last day: a half day takes its half.
        /// </summary>
        public decimal? timefrom => vtype == VacationType.DayPart && Fraction == DayPart.SecondHalf ? 0.5m : 0m;
        public decimal? timeto => vtype == VacationType.DayPart && Fraction == DayPart.FirstHalf ? 0.5m : 1m;

        protected VacationBase(vacation vacation, CsbehereDbContext ctx)
        {
            _ctx = ctx;
            originalVacation = vacation;
            editedPerson = vacation.personduty.person;
            DateFrom = vacation.datefrom.Date;
            DateTo = vacation.dateto.Date;
            vtype = DateTo > DateFrom ? VacationType.ManyDays : vacation.timefrom == 0 && vacation.timeto == 1 ? VacationType.FullDay : VacationType.DayPart;
            Fraction = vacation.timefrom >= 0.5m ? DayPart.SecondHalf : DayPart.FirstHalf;
            Note = vacation.note;
            Init();
            PersonDuty = vacation.personduty;
            Activity = vacation.activity;
        }

        protected VacationBase(CsbehereDbContext ctx, person person, DateTime dayfrom, DateTime? dayto)
        {
            _ctx = ctx;
            originalVacation = new vacation();
            editedPerson = person;
            DateFrom = dayfrom.Date;
            DateTo = (dayto ?? dayfrom).Date;
            vtype = DateTo > DateFrom ? VacationType.ManyDays : VacationType.FullDay;
            Init();
            PersonDuty = PersonDuties.FirstOrDefault();
        }

        /// <summary>
        /// The dialog's values as sent back: a single day (whole or half) ends on its start day; a
        /// missing date stays empty (DateTime.MinValue).
        /// </summary>
        protected VacationBase(CsbehereDbContext ctx, int? loggedId, person edited, vacation original, VacationType? vtype, DateTime? dateTo, DateTime? dateFrom,
            DayPart? fraction, int? duty, int? activity, string note)
        {
            _ctx = ctx;
            LoggedPersonId = loggedId;
            editedPerson = edited;
            originalVacation = original ?? new vacation();
            this.vtype = vtype ?? VacationType.FullDay;
            Fraction = fraction ?? DayPart.FirstHalf;
            DateFrom = dateFrom?.Date ?? default;
            DateTo = this.vtype == VacationType.ManyDays ? dateTo?.Date ?? default : DateFrom;
            Note = note;
            Init();
            PersonDuty = PersonDuties.FirstOrDefault(pd => pd.persondutyid == duty);
            Activity = Activities.FirstOrDefault(a => a.activityid == activity);
        }

        /// <summary>
        /// The block activities the person may use, his duties running in the dialog's days, and
        /// whether the dialog's time overlaps another of his vacations.
        /// </summary>
        private void Init()
        {
            var personid = editedPerson.personid;
            Activities = _ctx.person_allactivities.Where(pa => pa.personid == personid).Select(pa => pa.activity)
                .Where(a => a.blockpresence).OrderBy(a => a.normalordering).ToList();
            var from = DateFrom;
            var to = DateTo;
            PersonDuties = _ctx.personduties.Where(pd => pd.personid == personid && pd.fromdate <= to && (pd.todate == null || pd.todate >= from))
                .OrderBy(pd => pd.fromdate).ToList();

            var start = DateFrom.AddDays((double)timefrom);
            var end = DateTo.AddDays((double)timeto);
            var vacationid = originalVacation.vacationid;
            _isOverlapping = _ctx.vacations.Where(v => v.personduty.personid == personid && v.vacationid != vacationid).AsEnumerable()
                .Any(v => v.datetimefrom < end && start < v.datetimeto);
        }

        protected virtual bool EnsureRightsOK() => editedPerson.HaveRightForVacationChanges(_ctx, LoggedPersonId);

        /// <summary>
        /// Shows the dialog; true when it is confirmed.
        /// </summary>
        protected abstract bool ShowDialog();

        public bool ShowEditDialog()
        {
            if (!EnsureRightsOK() || !ShowDialog())
                return false;
            Apply();
            originalVacation.lastchangedby = LoggedPersonId;
            originalVacation.lastchangedatat = DateTime.Now;
            return true;
        }

        public bool ShowAddDialog(out vacationex added)
        {
            added = null;
            if (!EnsureRightsOK() || !ShowDialog())
                return false;
            Apply();
            originalVacation.createdat = DateTime.Now;
            originalVacation.createdby = LoggedPersonId;
            _ctx.vacations.Add(originalVacation);
            added = new vacationex(originalVacation);
            return true;
        }

        private void Apply()
        {
            originalVacation.personduty = PersonDuty;
            originalVacation.activity = Activity;
            originalVacation.datefrom = DateFrom;
            originalVacation.dateto = DateTo;
            originalVacation.timefrom = timefrom.Value;
            originalVacation.timeto = timeto.Value;
            originalVacation.note = Note;
        }
    }
}
