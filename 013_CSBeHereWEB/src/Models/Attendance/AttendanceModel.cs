/*
 * Builds view models for the attendance pages. SaldoBoxesModel fills Boxes with header, caption
 * and value triples that summarise a user's time balance, either overall or for one fund activity,
 * through a database context it keeps for its whole lifetime. AttendanceModel loads the fund
 * activity and duty select lists once, in its constructor. EditVacationDialogModel extends
 * VacationBase with form-ready values, lazily computed lengths, validation that also fills
 * ErrorMessage, a rights check, and a save that commits only when the edited person's vacations do
 * not overlap.
 */
using Lantavex.Base;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions;
using MilaLio;
using MilaLio.Const;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace CSBeHereWEB.Models.Attendance
{
    public class SaldoBoxesModel
    {
        /// <summary>
        /// Shared by both box generators, so one model instance reads through a single context.
        /// </summary>
        private readonly CsbehereDbContext dbc = new CsbehereDbContext();

        private int UserId { get; }

        private int? ActivityId { get; }

        /// <summary>
        /// Each entry is a header (a date part such as weekday, month or year, or a marker token),
        /// a caption, and a formatted value. GenerateTopBoxes and GenerateBottomBoxes only append,
        /// so calling both gives top entries first, and calling either twice duplicates them.
        /// </summary>
        public List<Tuple<string, string, string>> Boxes { get; }

        public SaldoBoxesModel(int userId, int? activityId)
        {
            UserId = userId;
            ActivityId = activityId;

            Boxes = new List<Tuple<string, string, string>>();
        }

        public void GenerateTopBoxes()
        {
            // With no activity the boxes show general attendance; with one they show the fund
            // figures for that activity.
            if (!ActivityId.HasValue)
            {
                // The month balance covers the first of the month up to yesterday, so today's time
                // is not counted twice with the box below.
                var valuesMonth = dbc.computepersonbalance(DateTime.Today.StartOfMonth(), DateTime.Today.AddDays(-1), UserId);

                var presenceComputer = new PresenceComputer(dbc, DateTime.Today, DateTime.Today.AddDays(1), new int[] { UserId }, true);
                // Sums the length of every combined presence interval clipped to today, in ticks.
                // For example, intervals of 3 h and 4 h 30 min add up to the ticks of 7 h 30 min.
                var comPresVals = (from p in PresenceUtils.computecombinedpresence(presenceComputer).ToList() select p.presence.Sum(pr => pr.getlength(DateTime.Today).Ticks)).Sum();
                Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("ddd"), generally.Today, TimeSpan.FromTicks(comPresVals).ToHoursAndMinutes()));
                Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("MMM"), generally.BalanceOfPreviousDays, valuesMonth.ToHoursAndMinutes()));
            }
            else
            {
                // Only one activity is requested for the whole current year, so grouping by
                // activity yields at most one group, and FirstOrDefault returns null when the
                // computer returns no rows.
                var prediction = new ActivityFundComputer(dbc, DateTime.Today.FirstDayOfYear(), DateTime.Today.LastDayOfYear(), DateTime.Today, new int[] { UserId }, new[] { ActivityId.Value }).Compute().GroupBy(i => i.activity).FirstOrDefault();

                if (prediction != null)
                {
                    // Time already taken this year for the activity, summed over all rows of the
                    // group.
                    Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("yyyy"), Sentences.TakenThisYear, prediction.Sum(d => d.lastdays_ts).ToHoursAndMinutes()));
                    Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("MMM"), Sentences.BalanceOfPreviousDay, prediction.Sum(d => d.fundtodayearly_ts)
                        .ToHoursAndMinutes()));
                }
                else
                {
                    // A dash stands in for each value, so the view still gets the same two boxes
                    // when there is no fund data.
                    Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("yyyy"), Sentences.TakenThisYear, "–"));
                    Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("MMM"), Sentences.BalanceOfPreviousDay, "–"));
                }
            }
        }

        public void GenerateBottomBoxes()
        {
            if (!ActivityId.HasValue)
            {
                new CsbehereDbContext();

                // Only the second item of the total-saldo result is shown; a null value is
                // displayed as a double dash.
                TimeSpan? consumedTimeOfCurrentYear = PresenceUtils.ComputeTotalSaldo(UserId).Item2;

                // The marker token replaces a date header for this single overall box.
                Boxes.Add(new Tuple<string, string, string>("_INFINITY_", generally.TotalSaldo, (consumedTimeOfCurrentYear != null ? consumedTimeOfCurrentYear.Value.ToHoursAndMinutes() : "––")));
            }
            else
            {
                // Repeats the same yearly fund computation as GenerateTopBoxes, since each
                // generator runs on its own.
                var prediction = new ActivityFundComputer(dbc, DateTime.Today.FirstDayOfYear(), DateTime.Today.LastDayOfYear(), DateTime.Today, new int[] { UserId }, new[] { ActivityId.Value }).Compute().GroupBy(i => i.activity).FirstOrDefault();

                if (prediction != null)
                {
                    // Planned time for the rest of the year, next to the projected future balance
                    // in the following box.
                    Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("yyyy"), Sentences.ScheduledToTaken, prediction.Sum(d => d.planned_ts).ToHoursAndMinutes()));
                    Boxes.Add(new Tuple<string, string, string>("_HOURS_", Sentences.BalanceFuture, prediction.Sum(d => d.futurefundyearly_ts).ToHoursAndMinutes()));
                }
                else
                {
                    Boxes.Add(new Tuple<string, string, string>(DateTime.Now.ToString("yyyy"), Sentences.ScheduledToTaken, "–"));
                    Boxes.Add(new Tuple<string, string, string>("_HOURS_", Sentences.BalanceFuture, "–"));
                }
            }
        }
    }

    /// <summary>
    /// Holds the select lists for the attendance page, filled once when the model is constructed.
    /// </summary>
    public class AttendanceModel
    {
        private int? LoggedPersonId { get; }

        public List<SelectListItem> FondsList { get; }

        public List<SelectListItem> Personduties { get; }

        public AttendanceModel(int? loggedPersonId)
        {
            LoggedPersonId = loggedPersonId;

            using (var ctx = new CsbehereDbContext())
            {
                // Only activities flagged for fund management are offered.
                FondsList = ctx.activities.Where(x => x.fundmanagement).Select(x => new SelectListItem { Text = x.name, Value = x.activityid.ToString() }).ToList();

                // Yields an empty list, rather than null, when no person matches the id or the
                // person has no duties.
                Personduties = ctx.persons.FirstOrDefault(x => x.personid == loggedPersonId)
                    ?.personduties?.Select(x => new SelectListItem { Text = x.name, Value = x.persondutyid.ToString() })?.ToList() ?? new List<SelectListItem>();
            }
        }
    }



    /// <summary>
    /// Backs the add/edit vacation dialog on top of the shared vacation state kept by VacationBase.
    /// </summary>
    public class EditVacationDialogModel : VacationBase
    {
        private double? dayCount;

        private double? hourCount;

        public bool DialogShowen { get; set; }


        /// <summary>
        /// Computed on first read through ComputeTime, which also fills HourCount. The value is
        /// cached afterwards, so later changes to the dates or duty show up only after ComputeTime
        /// is called again.
        /// </summary>
        public double DayCount
        {
            get
            {
                if (dayCount == null)
                {
                    ComputeTime();
                }
                return dayCount.Value;
            }
        }

        public double HourCount
        {
            get
            {
                if (hourCount == null)
                {
                    ComputeTime();
                }

                return hourCount.Value;
            }
        }

        public VacationType Vtype => vtype;

        public int? VacationPersonId => editedPerson?.personid;


        public List<SelectListItem> AvialableActivitiesSelect
        {
            get
            {
                return Activities.ToList().ConvertAll(a =>
                    new SelectListItem()
                    {
                        Text = a.name,
                        Value = a.activityid.ToString(),
                        Selected = Activity?.activityid == a.activityid
                    }
                );
            }
        }

        public List<SelectListItem> PersonDutiesSelect
        {
            get
            {
                return PersonDuties.ToList().ConvertAll(a =>
                    new SelectListItem()
                    {
                        Text = a.name,
                        Value = a.persondutyid.ToString(),
                        Selected = PersonDuty?.persondutyid == a.persondutyid
                    }
                );
            }

        }

        /// <summary>
        /// Offers exactly two half-day choices, preselecting the one that matches Fraction.
        /// </summary>
        public List<SelectListItem> FractionList
        {
            get
            {
                var list = new List<SelectListItem>();
                list.Add(new SelectListItem() { Text = generally.FirstHalf, Value = DayPart.FirstHalf.ToString(), Selected = this.Fraction == DayPart.FirstHalf });
                list.Add(new SelectListItem() { Text = generally.SecondHalf, Value = DayPart.SecondHalf.ToString(), Selected = this.Fraction == DayPart.SecondHalf });
                return list;
            }
        }

        /// <summary>
        /// ISO-style date strings suit HTML date inputs regardless of the current culture.
        /// </summary>
        public string DateFromForm => DateFrom.ToString("yyyy-MM-dd");

        public string DateToForm => DateTo.ToString("yyyy-MM-dd");

        /// <summary>
        /// A vacation id of 0 is reported as null, and so is a missing original vacation.
        /// </summary>
        public int? VacationId => originalVacation?.vacationid != 0 ? originalVacation?.vacationid : null;

        /// <summary>
        /// Reading this property has a side effect: it overwrites ErrorMessage with every failed
        /// check joined by newlines, covering dates in the wrong order, a missing activity, a
        /// missing duty and an overlap. It returns true only when that message is empty.
        /// </summary>
        public bool CanConfirm
        {
            get
            {
                List<string> errors = new List<string>();

                if (DateFrom > DateTo)
                {
                    errors.Add("Prezence má čas ukončení před časem zahájení.");
                }
                if (Activity == null)
                {
                    errors.Add("Pole Aktivita je povinné.");
                }
                if (PersonDuty == null)
                {
                    errors.Add("Pole Úvazek je povinné.");
                }
                if (_isOverlapping)
                {
                    errors.Add("V kolizi s jinou blokovou prezencí.");
                }

                ErrorMessage = String.Join("\n", errors);
                return ErrorMessage == String.Empty;
            }
        }

        public EditVacationDialogModel(vacation vacation, int loggedPersonId, CsbehereDbContext ctx) : base(vacation, ctx)
        {
            LoggedPersonId = loggedPersonId;
            DialogShowen = true;
        }

        public EditVacationDialogModel(CsbehereDbContext ctx, int? personid, person person, VacationType vtype, DateTime dayfrom, DateTime? dayto = null) : base(ctx, person, dayfrom, dayto)
        {
            LoggedPersonId = personid;
            this.vtype = vtype;
            DialogShowen = true;
        }

        public EditVacationDialogModel(CsbehereDbContext ctx, int? personid, person editedPerson, vacation originalVacation, VacationType? vtype, DateTime? dateTo, DateTime? dateFrom, DayPart? fraction, int? duty, int? activity, string note) : base(ctx, personid, editedPerson, originalVacation, vtype, dateTo, dateFrom, fraction, duty, activity, note)
        {
            LoggedPersonId = personid;
            DialogShowen = true;
        }

        /// <summary>
        /// Both lengths are computed by database functions for the selected duty and the date and
        /// time range, so PersonDuty must be set before this runs.
        /// </summary>
        public void ComputeTime()
        {
            dayCount = _ctx.vacationlength_days(PersonDuty.persondutyid, DateFrom, DateTo, timefrom, timeto);
            hourCount = _ctx.vacationlength_hours(PersonDuty.persondutyid, DateFrom, DateTo, timefrom, timeto);
        }


        /// <summary>
        /// A user without general vacation rights may still edit their own block, unless it has
        /// already been authorised. Anyone else without rights is refused, and ErrorMessage says
        /// why.
        /// </summary>
        protected override bool EnsureRightsOK()
        {
            if (!editedPerson.HaveRightForVacationChanges(_ctx, LoggedPersonId))
            {
                if (LoggedPersonId != editedPerson.personid)
                {
                    ErrorMessage = Sentences.YouDoNotHavePermissionEditBlockActivities;
                    return false;
                }
                if (originalVacation.presauthid != null)
                {
                    ErrorMessage = Sentences.ThisBlockIsAuthorizedCannotEdit;
                    return false;
                }

            }

            return true;
        }

        public bool SaveChangesAndCheckOverlap()
        {

            // Saving inside the transaction lets the overlap check see the new rows. When an
            // overlap is found, Commit is never called and the using block disposes the
            // uncommitted transaction.
            using (var transaction = _ctx.BeginTransaction())
            {
                _ctx.SaveChanges();

                if (editedPerson.VacationsOverlap(_ctx) == false)
                {
                    transaction.Commit();
                    return true;
                }
                else
                {
                    ErrorMessage = Sentences.ErrorSavingHolidayChanges;
                    return false;
                }

            }

        }

        protected override bool ShowDialog()
        {
            return DialogShowen;
        }
    }
}
