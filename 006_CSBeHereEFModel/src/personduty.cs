/*
 * Entity for a duty of a person, holding dates, hours, wages and reporting values plus four child
 * collections: vacations, duty activities with their funds, dated schedules and activity transform
 * rows. AssignBaseData copies another duty onto this one, scalars first. It then merges three
 * child collections in two passes each, first dropping rows the source lacks, then updating or
 * adding one row per source row. Drop takes a row out of the collection and, when the context
 * tracks it, out of its set; SameXForm decides which transform rows match. The merge does not
 * touch vacations.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Data.Entity;
    using System.Linq;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A duty (work contract) of a person from fromdate to todate, with its hours, wages and schedules.
    /// </summary>
    public class personduty : BaseModel, IKeyEquatable<personduty>, IComparableByKey<personduty> 
    {
        /// <summary>
        /// Each collection starts as an empty HashSet, so a new duty can be filled and merged
        /// without null checks; any later setter can replace them.
        /// </summary>
        public personduty()
        {
            this.vacations = new HashSet<vacation>();
            this.persondutyactivities = new HashSet<persondutyactivity>();
            this.persondutyschedules = new HashSet<persondutyschedule>();
            this.personduty_activityxforms = new HashSet<personduty_activityxform>();
        }
    
        #region Primitive Properties
    
        private int _persondutyid;
        private int _personid;
        private string _name;
        private System.Nullable<int> _persondutytemplateid;
        private System.DateTime _fromdate;
        /// <summary>
        /// todate is nullable while fromdate is not, so only the end can be left empty.
        /// </summary>
        private System.Nullable<System.DateTime> _todate;
        private decimal _weekhours;
        private System.Nullable<decimal> _dayhours;
        private System.Nullable<decimal> _hourlywage;
        private System.Nullable<decimal> _fixedwage;
        private ReportingType _reportingtype;
        private System.Nullable<decimal> _mealticketafterhours;
        private person _person;
        private persondutytemplate _persondutytemplate;
        private ICollection<vacation> _vacations;
        private ICollection<persondutyactivity> _persondutyactivities;
        private ICollection<persondutyschedule> _persondutyschedules;
        private ICollection<personduty_activityxform> _personduty_activityxforms;
        public int persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public System.Nullable<int> persondutytemplateid
        {
            get { return _persondutytemplateid; }
            set { this.SetProperty(ref _persondutytemplateid, value, "persondutytemplateid"); }
        }
        public System.DateTime fromdate
        {
            get { return _fromdate; }
            set { this.SetProperty(ref _fromdate, value, "fromdate"); }
        }
        public System.Nullable<System.DateTime> todate
        {
            get { return _todate; }
            set { this.SetProperty(ref _todate, value, "todate"); }
        }
        public decimal weekhours
        {
            get { return _weekhours; }
            set { this.SetProperty(ref _weekhours, value, "weekhours"); }
        }
        public System.Nullable<decimal> dayhours
        {
            get { return _dayhours; }
            set { this.SetProperty(ref _dayhours, value, "dayhours"); }
        }
        public System.Nullable<decimal> hourlywage
        {
            get { return _hourlywage; }
            set { this.SetProperty(ref _hourlywage, value, "hourlywage"); }
        }
        public System.Nullable<decimal> fixedwage
        {
            get { return _fixedwage; }
            set { this.SetProperty(ref _fixedwage, value, "fixedwage"); }
        }
        public ReportingType reportingtype
        {
            get { return _reportingtype; }
            set { this.SetProperty(ref _reportingtype, value, "reportingtype"); }
        }
        public System.Nullable<decimal> mealticketafterhours
        {
            get { return _mealticketafterhours; }
            set { this.SetProperty(ref _mealticketafterhours, value, "mealticketafterhours"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual persondutytemplate persondutytemplate
        {
            get { return _persondutytemplate; }
            set { this.SetProperty(ref _persondutytemplate, value, "persondutytemplate"); }
        }
        public virtual ICollection<vacation> vacations
        {
            get { return _vacations; }
            set { this.SetProperty(ref _vacations, value, "vacations"); }
        }
        public virtual ICollection<persondutyactivity> persondutyactivities
        {
            get { return _persondutyactivities; }
            set { this.SetProperty(ref _persondutyactivities, value, "persondutyactivities"); }
        }
        public virtual ICollection<persondutyschedule> persondutyschedules
        {
            get { return _persondutyschedules; }
            set { this.SetProperty(ref _persondutyschedules, value, "persondutyschedules"); }
        }
        public virtual ICollection<personduty_activityxform> personduty_activityxforms
        {
            get { return _personduty_activityxforms; }
            set { this.SetProperty(ref _personduty_activityxforms, value, "personduty_activityxforms"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// The key is persondutyid alone, so two unsaved duties both with id 0 are key-equal. A
        /// null other throws.
        /// </summary>
        public bool KeyEquals(personduty other)
        {
            return persondutyid == other.persondutyid;
        }
    
        public Expression<Func<personduty, bool>> GetKeyComparer()
        {
            return other => persondutyid == other.persondutyid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// Makes this duty a copy of source: its values, fund, schedule and activity transform rows.
        /// Rows this duty has and source has not are removed, also from ctx.
        /// </summary>
        public void AssignBaseData(personduty source, CsbehereDbContext ctx)
        {
            // persondutyid and personid are not copied, so this duty keeps its identity and its
            // person. The template is taken over as a reference, not copied.
            name = source.name;
            persondutytemplate = source.persondutytemplate;
            fromdate = source.fromdate;
            todate = source.todate;
            weekhours = source.weekhours;
            dayhours = source.dayhours;
            hourlywage = source.hourlywage;
            fixedwage = source.fixedwage;
            reportingtype = source.reportingtype;
            mealticketafterhours = source.mealticketafterhours;
    
            // ToList takes a snapshot before Drop removes rows; removing from a collection such as
            // a HashSet while Where still enumerates it would throw InvalidOperationException.
            // Activities match by activityid alone. Example: this duty has activities 1 and 2 and
            // source has 2 and 3, so row 1 is dropped, row 2 updated and row 3 added.
            foreach (var pda in persondutyactivities.Where(a => !source.persondutyactivities.Any(s => s.activityid == a.activityid)).ToList())
                Drop(persondutyactivities, pda, ctx);
            foreach (var s in source.persondutyactivities)
            {
                // SingleOrDefault throws if this duty holds two rows with the same activityid;
                // duplicates in source hit the same row twice, and the last values win.
                var pda = persondutyactivities.SingleOrDefault(a => a.activityid == s.activityid);
                if (pda == null)
                    persondutyactivities.Add(pda = new persondutyactivity { activityid = s.activityid, activity = s.activity });
                pda.firstyearfund = s.firstyearfund;
                pda.nextyearfund = s.nextyearfund;
            }
    
            // Schedules are matched by fromdate alone, compared as DateTime, so only an exact date
            // and time counts as the same schedule.
            foreach (var pds in persondutyschedules.Where(p => !source.persondutyschedules.Any(s => s.fromdate == p.fromdate)).ToList())
                Drop(persondutyschedules, pds, ctx);
            foreach (var s in source.persondutyschedules)
            {
                var pds = persondutyschedules.SingleOrDefault(p => p.fromdate == s.fromdate);
                // A new schedule only gets fromdate here; its week schedule, advanced schedule and
                // reference date are copied just below, as for existing rows.
                if (pds == null)
                    persondutyschedules.Add(pds = new persondutyschedule { fromdate = s.fromdate });
                pds.weekschedule = s.weekschedule;
                pds.advancedschedule = s.advancedschedule;
                pds.advancedschedulerefdate = s.advancedschedulerefdate;
            }
    
            // Transform rows have no natural key, so SameXForm, called with the source row first,
            // decides a match; ToList snapshots the collection again before dropping.
            foreach (var pax in personduty_activityxforms.Where(p => !source.personduty_activityxforms.Any(s => SameXForm(s, p))).ToList())
                Drop(personduty_activityxforms, pax, ctx);
            foreach (var s in source.personduty_activityxforms)
            {
                var pax = personduty_activityxforms.SingleOrDefault(p => SameXForm(s, p));
                if (pax == null)
                    personduty_activityxforms.Add(pax = new personduty_activityxform { pdactxformid = s.pdactxformid });
                pax.weekschedule = s.weekschedule;
                pax.fromactivity = s.fromactivity;
                pax.toactivity = s.toactivity;
            }
        }
    
        /// <summary>
        /// Saved rows are matched by id, new ones by their schedule and activities.
        /// </summary>
        private static bool SameXForm(personduty_activityxform a, personduty_activityxform b)
        {
            // Argument order matters. When a has an id, only the ids are compared; when a is
            // unsaved (id 0), b must be unsaved too and equal to a in weekschedule, fromactivity
            // and toactivity by ==. Example: a with id 5 and b with id 5 match; a with id 0 and b
            // with id 5 never match; two id-0 rows with the same three values match.
            return a.pdactxformid != 0 ? a.pdactxformid == b.pdactxformid
                : b.pdactxformid == 0 && a.weekschedule == b.weekschedule && a.fromactivity == b.fromactivity && a.toactivity == b.toactivity;
        }
    
        private static void Drop<T>(ICollection<T> rows, T row, CsbehereDbContext ctx) where T : class
        {
            // Removing a row from the collection alone only severs the relationship in Entity
            // Framework; Set<T>().Remove marks a tracked row Deleted so that SaveChanges deletes
            // it. A row the context does not track (state Detached) is only taken out of the
            // collection.
            rows.Remove(row);
            if (ctx.Entry(row).State != EntityState.Detached)
                ctx.Set<T>().Remove(row);
        }
    
        #endregion
    }
}
