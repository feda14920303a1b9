/*
 * Entity for a duty template. It holds a name, hours, wages, a reporting type, an optional date
 * range, mealticketafterhours and optional week and advanced schedules, plus the collection of
 * duties that point to it. Setters go through SetProperty with the property name. Its value fields
 * mirror those of personduty, but AssignBaseData passes only the template reference on to a duty.
 * The template keeps one schedule pair directly rather than dated schedule rows. Identity is
 * persondutytemplateid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Values a new duty can take over.
    /// </summary>
    public class persondutytemplate : BaseModel, IKeyEquatable<persondutytemplate>, IComparableByKey<persondutytemplate> 
    {
        /// <summary>
        /// personduties starts as an empty HashSet, so duties can be added to a new template
        /// without a null check.
        /// </summary>
        public persondutytemplate()
        {
            this.personduties = new HashSet<personduty>();
        }
    
        #region Primitive Properties
    
        private int _persondutytemplateid;
        private string _name;
        /// <summary>
        /// weekhours is the only non-nullable number; dayhours, both wages and mealticketafterhours
        /// may be null.
        /// </summary>
        private decimal _weekhours;
        private System.Nullable<decimal> _dayhours;
        private System.Nullable<decimal> _hourlywage;
        private System.Nullable<decimal> _fixedwage;
        private ReportingType _reportingtype;
        /// <summary>
        /// fromdate is nullable here, unlike personduty.fromdate, so a template may have no start
        /// date; assigning it to a duty needs a value, because personduty.fromdate is a
        /// non-nullable DateTime.
        /// </summary>
        private System.Nullable<System.DateTime> _fromdate;
        private System.Nullable<System.DateTime> _todate;
        private System.Nullable<decimal> _mealticketafterhours;
        /// <summary>
        /// The template holds one week schedule id and one advanced schedule id directly, each
        /// nullable, where a duty keeps a list of dated persondutyschedule rows.
        /// </summary>
        private System.Nullable<int> _weekscheduleid;
        private System.Nullable<int> _advancedscheduleid;
        private weekschedule _weekschedule;
        private advancedschedule _advancedschedule;
        private ICollection<personduty> _personduties;
        public int persondutytemplateid
        {
            get { return _persondutytemplateid; }
            set { this.SetProperty(ref _persondutytemplateid, value, "persondutytemplateid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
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
        public System.Nullable<System.DateTime> fromdate
        {
            get { return _fromdate; }
            set { this.SetProperty(ref _fromdate, value, "fromdate"); }
        }
        public System.Nullable<System.DateTime> todate
        {
            get { return _todate; }
            set { this.SetProperty(ref _todate, value, "todate"); }
        }
        public System.Nullable<decimal> mealticketafterhours
        {
            get { return _mealticketafterhours; }
            set { this.SetProperty(ref _mealticketafterhours, value, "mealticketafterhours"); }
        }
        public System.Nullable<int> weekscheduleid
        {
            get { return _weekscheduleid; }
            set { this.SetProperty(ref _weekscheduleid, value, "weekscheduleid"); }
        }
        public System.Nullable<int> advancedscheduleid
        {
            get { return _advancedscheduleid; }
            set { this.SetProperty(ref _advancedscheduleid, value, "advancedscheduleid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual weekschedule weekschedule
        {
            get { return _weekschedule; }
            set { this.SetProperty(ref _weekschedule, value, "weekschedule"); }
        }
        public virtual advancedschedule advancedschedule
        {
            get { return _advancedschedule; }
            set { this.SetProperty(ref _advancedschedule, value, "advancedschedule"); }
        }
        /// <summary>
        /// Duties that reference this template; the shown code never adds to this collection
        /// directly.
        /// </summary>
        public virtual ICollection<personduty> personduties
        {
            get { return _personduties; }
            set { this.SetProperty(ref _personduties, value, "personduties"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares persondutytemplateid only, so two new templates both with id 0 are key-equal. A
        /// null other throws.
        /// </summary>
        public bool KeyEquals(persondutytemplate other)
        {
            return persondutytemplateid == other.persondutytemplateid;
        }
    
        /// <summary>
        /// Captures this, so the id is read when the predicate runs, not copied now.
        /// </summary>
        public Expression<Func<persondutytemplate, bool>> GetKeyComparer()
        {
            return other => persondutytemplateid == other.persondutytemplateid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
