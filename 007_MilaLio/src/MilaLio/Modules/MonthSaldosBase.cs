/*
 * Builds monthly balance statistics for each person duty over the selected month and manages the
 * sums stored for them, leaving UI work to subclasses through abstract hooks. The constructor
 * reads the logged person's stored settings (checked people and grouping index). Compute loads the
 * month's stats, sorts them, attaches a year-to-date balance, builds dynamic activity columns, and
 * then raises a change for Persons. SaveMonthSums writes work and activity sums for the given
 * stats, while UnsaveMonthSums deletes stored sums from the stats' month onward after confirmation
 * and then recomputes. Changing SelectedMonth or OrderByDuty only takes effect when CanSwitchView
 * allows it, and is followed by Clean.
 */
using CSBeHereEFModel;
using CSBeHereEFPlus;
using Csbehere.Utils;
using Lantavex.Base;
using Lantavex.Entity;
using MilaLio.CommonControls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System;
using System.Data.Entity;
using Z.EntityFramework.Plus;

namespace MilaLio.Modules
{
    /// <summary>
    /// Subclasses supply confirmation, messages, the checked-people selection and the column
    /// templates, and this class drives the computation and persistence around them.
    /// </summary>
    public abstract class MonthSaldosBase : VMBase
    {
        /// <summary>
        /// When true, Compute sorts by reporting type rank before the names.
        /// </summary>
        protected bool _orderByDuty;

        /// <summary>
        /// Replaced on every Compute, and shows only stats of checked people.
        /// </summary>
        protected ICollectionView _peopleView;

        public bool OrderByDuty
        {
            get { return _orderByDuty; }
            set
            {
                // If switching is refused, the assignment is dropped and the old value stays.
                if (CanSwitchView())
                {
                    _orderByDuty = value;
                    Clean();
                }
            }
        }

        /// <summary>
        /// Compute treats this as the first day of the month, deriving the month end from it.
        /// </summary>
        protected DateTime selectedMonth = DateTime.Today.StartOfMonth();
        public DateTime SelectedMonth
        {
            get { return selectedMonth; }
            set 
            { 
                // Same guard as OrderByDuty, so a refused switch keeps the current month.
                if(CanSwitchView())
                {
                    selectedMonth = value;
                    Clean();
                }
            }
        }

        /// <summary>
        /// Stays null until Compute first runs.
        /// </summary>
        public IEnumerable<personstat> Persons { get; protected set; }

        public string TabTitle
        {
            get { return Csbehere.Properties.Labels.MesicniPrehledSalda; }
        }

        protected abstract bool ConfirmUnsaveMonthSums(int cnttodelete, int cntduties);
        protected abstract void Message(string message);
        protected abstract bool CanSwitchView();
        protected abstract void Clean();

        public int PersonGroupingIndex { get; set; }

        protected int? LoggedPersonId { get; }

        protected MonthSaldosBase(int? loggedPersonId)
        {
            LoggedPersonId = loggedPersonId;
            using (var ctx = new CsbehereDbContext())
            {
                var personsS = ctx.PersonSettingsPersonList(LoggedPersonId, "MonthSaldosPeople").Future_Empty();
                var groupingIndexS = ctx.PreparePersonInt(LoggedPersonId, "MonthSaldosGroupingIndex");

                // The grouping index falls back to 0 when no value is stored.
                PersonGroupingIndex = groupingIndexS.Value() ?? 0;
                InitCheckedPeople(personsS.Value());
            }
        }

        protected abstract void InitCheckedPeople(IEnumerable<person> persons);
        protected abstract ICollection<person> GetCheckedPeople();

        protected abstract void SetDynamicColumns(IEnumerable<ColumnDefLib> columns);
        protected abstract IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act);
        protected abstract ColumnDefLib CreateActivityTemplate_End(activity act);
        protected abstract IEnumerable<ColumnDefLib> CreateActivityTemplates_Fund(activity act);

        protected void Compute()
        {
            // One month ahead minus one day gives the month's last day, e.g. starting on the 1st
            // of a 30-day month yields the 30th.
            var enddate = (SelectedMonth.AddMonths(1)).AddDays(-1);
            using (var ctx = new CsbehereDbContext())
            {
                var personstatsN = Utils.PresenceUtils.computepersonstats(ctx, SelectedMonth, enddate);
                if(OrderByDuty)
                {
                    // Tuples compare item by item, so FULL (0) sorts before WORK (1) before any
                    // other type (2), then by last and first name.
                    personstatsN = personstatsN.OrderBy(ps => Tuple.Create(ReportingTypeToOrder(ps.personduty.reportingtype), ps.person.lastname, ps.person.firstname));                        
                }
                else
                {
                    personstatsN = personstatsN.OrderBy(ps => Tuple.Create(ps.person.lastname, ps.person.firstname));                        
                }
                // Materialized so the view, the loop below and later saves all share the same stat
                // objects.
                Persons = personstatsN.ToList();
                _peopleView = CreatePeopleView(Persons);
                // The year-to-date range ends at the month's last day but is capped at yesterday
                // while that day is today or later.
                var prevenddate = SelectedMonth.AddMonths(1).AddDays(-1);
                if (prevenddate >= DateTime.Today)
                {
                    prevenddate = DateTime.Today.AddDays(-1);
                }

                // ToDictionary throws if two stats share the same personduty key.
                var totaltimes = Utils.PresenceUtils.computepersonstats(ctx, SelectedMonth.FirstDayOfYear(), prevenddate, null, false)
                    .ToDictionary(p => p.personduty, p => p.balance, null);
                foreach (var pstat in Persons)
                {
                    TimeSpan ytotalwt;
                    // Duties missing from the year-to-date stats keep their previous AdditInfos.
                    if (totaltimes.TryGetValue(pstat.personduty, out ytotalwt))
                    {
                        // Fractional minutes are truncated, e.g. a balance of 1h30m20s becomes 90.
                        pstat.AdditInfos = (int)ytotalwt.TotalMinutes; // for external comparison (excel) 
                    }
                }

                // ones with some significance (have some sums)
                var usedactivities = new HashSet<int>(Persons.Where(p => p.activitysums != null).SelectMany(p => p.activitysums.AsEnumerable()).Select(g => g.Key));

                // The presence mode checks run in memory after AsEnumerable; an activity is shown
                // if it reports individually and is either always shown or used by some stat.
                var displayablemidactivities = ctx.activities.OrderBy(a => a.name).AsEnumerable().Where(a => a.presencemode.ReportIndividually() && (a.presencemode.IsAlways() || usedactivities.Contains(a.activityid))).ToList();

                // Fund activities are filtered within the query, independent of usage.
                var displayablefundactivities = ctx.activities.OrderBy(a => a.name).Where(a => a.fundmanagement).ToList();


                // adding dynamic cols in codebehind - because of var time span selection and hence var column count
                // CAREFUL: binding would crash without col.collindex specified!!
                var displayactivitycolumns = displayablemidactivities.SelectMany(a => CreateActivityTemplates_Mid(a)).ToList();
                // Only the mid columns get an index, starting at 3, so the first one is 3, the
                // second 4, and so on.
                for (int i = 0; i < displayactivitycolumns.Count; ++i)
                {
                    displayactivitycolumns[i].index = i + 3; // some fixed columns at the beginning
                }
                var displayactivitycolumns_end = displayablemidactivities.Select(a => CreateActivityTemplate_End(a)).ToList();
                var displayfundactivitycolumns = displayablefundactivities.SelectMany(a => CreateActivityTemplates_Fund(a));

                // Columns are passed in a fixed order: mid columns, then end columns, then fund
                // columns.
                SetDynamicColumns(
                    displayactivitycolumns.Concat(displayactivitycolumns_end).Concat(displayfundactivitycolumns).ToList()
                 );
            }

            // Only Persons is announced; the replaced view is not.
            RaisePropertyChanged("Persons");
        }

        /// <summary>
        /// The WPF view sits in a method of its own, so Compute runs where WPF is missing (the web
        /// overrides this).
        /// </summary>
        protected virtual ICollectionView CreatePeopleView(IEnumerable<personstat> persons)
        {
            // The filter calls GetCheckedPeople for every item it evaluates, so changes to the
            // checked set apply on the next refresh of the view.
            var view = CollectionViewSource.GetDefaultView(persons);
            view.Filter = obj => (GetCheckedPeople().Any(cp => cp.personid == ((personstat)obj).person.personid));
            return view;
        }

        /// <summary>
        /// Sort rank used by Compute when ordering by duty.
        /// </summary>
        protected int ReportingTypeToOrder(ReportingType rt)
        {
            switch(rt)
            {
                case ReportingType.WORK_ACTIVITY_FULL: return 0;
                case ReportingType.WORK_ACTIVITY_WORK: return 1;
                default: return 2;
            }
        }

        protected List<personstat> GetUnsavableWork(List<personstat> allstats)
        {
            // Selects stats that have end minutes but neither start minutes nor a following work
            // sum.
            return allstats.Where(ps => ps.startminutes == null && ps.endminutes != null && ps.nextworksum == null).ToList();
        }

        /// <summary>
        /// Produces one line per unsavable activity, in the form "name - duty: error".
        /// </summary>
        protected List<string> GetUnsavableActivities(List<personstat> allstats)
        {
            var errors = new List<string>();
            foreach (var pstat in allstats)
            {
                foreach (var acerr in pstat.UnsavableActivities())
                {
                    errors.Add(pstat.person.firstnamelastname + " - " + pstat.personduty.name + ": " + acerr);
                }
            }
            return errors;
        }

        protected bool MonthIsStillRunning(IEnumerable<personstat> personstats)
        {
            // An empty sequence counts as not running.
            return personstats.Any(ps => ps.enddateplus1 > DateTime.Now);
        }

        /// <summary>
        /// Work problems win over activity problems, and only the first such person is named. It
        /// throws when both inputs are empty, so call it only after finding something unsavable.
        /// </summary>
        protected static string GetUnsavableText(IEnumerable<personstat> unsavables, IEnumerable<string> acerrors, string newLine = null)
        {
            if (unsavables.Any())
            {
                return string.Format(Csbehere.Properties.Labels.ChybiPocatecniSaldoPro, unsavables.First().person.firstnamelastname);
            }
            if (acerrors.Any())
            {
                return string.Join(newLine == null ? Environment.NewLine : newLine, acerrors);
            }
            throw new ApplicationException("not savable reason not found?!");
        }

        /// <summary>
        /// Every stat saves into the same context, and the single SaveChanges at the end writes
        /// everything in one go.
        /// </summary>
        protected void SaveMonthSums(IEnumerable<personstat> personstats)
        {
            using (var ctx = new CsbehereDbContext())
            {
                // revising keeping in mind the future rather than the past is sensible because:
                // - if it is not missing and it was not save changed, then it means it has been saved in the past as all revisions would end up there 
                foreach (var pstat in personstats)
                {
                    pstat.SaveWork(ctx);
                    pstat.SaveActivities(ctx);
                }

                ctx.SaveChanges();
            }
        }

        protected void UnsaveMonthSums(List<personstat> pstates)
        {
            // The start dates are collapsed with SingleOrNull, and a null result ends in the
            // not-found message.
            var theoldestmonthinpstates = pstates.Select(ps => ps.startdate).Distinct().SingleOrNull();
            if (theoldestmonthinpstates != null)
            {
                var duties = pstates.Select(ps => ps.personduty.persondutyid).ToList();
                using (var ctx = new CsbehereDbContext())
                {
                    // Both queries stay deferred and are reused below for counting and for the
                    // batch deletes, covering that month and every later month.
                    var toilworksaldos = ctx.persondutymonthworksums.Where(pdmws => duties.Contains(pdmws.persondutyid) && pdmws.month >= theoldestmonthinpstates);
                    var toilactivitieworksaldos = ctx.persondutymonthactivitysums.Where(pdmws => duties.Contains(pdmws.persondutyid) && pdmws.month >= theoldestmonthinpstates);

                    // Counts the distinct duties that have any stored sum.
                    var foundalldutyrelatedsaldos = (toilworksaldos.Select(pdmws => pdmws.persondutyid).Concat(toilactivitieworksaldos.Select(pdmas => pdmas.persondutyid))).Distinct().Count();

                    if (foundalldutyrelatedsaldos > 0)
                    {
                        // Total rows across both tables, e.g. 3 work rows plus 1 activity row for
                        // 2 duties gives 4, then confirmation is asked with (4, 2).
                        var foundsomeduties = (toilworksaldos.Count() + toilactivitieworksaldos.Count());
                        if (foundsomeduties < foundalldutyrelatedsaldos)
                        {
                            throw new ApplicationException("too few sums to delete, fewer than duties?!");
                        }

                        if (ConfirmUnsaveMonthSums(foundsomeduties, foundalldutyrelatedsaldos))
                        {
                            // Both batch deletes commit together, and Compute then reloads the
                            // stats and columns.
                            using (var transaction = ctx.BeginTransaction())
                            {
                                toilworksaldos.Delete();
                                toilactivitieworksaldos.Delete();
                                transaction.Commit();
                            }

                            Compute();
                        }
                    }
                    else
                    {
                        Message(Csbehere.Properties.Labels.SaldaNenalezena);
                    }
                }
            }
            else
            {
                Message(Csbehere.Properties.Labels.SaldaNenalezena);
            }
        }
    }
}
