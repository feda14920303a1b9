/*
 * Stores one rule of a worktimerounding that maps a source activity to a target activity under a
 * condition, optionally tied to a week schedule. Each id field has a navigation counterpart, and
 * each setter hands only its own field to BaseModel's SetProperty, so ids and objects are assigned
 * separately. Identity is activityxformid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Turns fromactivity into toactivity where condition holds (over midnight, in or out of a schedule,
    /// on holidays).
    /// </summary>
    public class activityxform : BaseModel, IKeyEquatable<activityxform>, IComparableByKey<activityxform> 
    {
        #region Primitive Properties
    
        private int _activityxformid;
        /// <summary>
        /// Non-nullable, so each transform belongs to exactly one worktimerounding.
        /// </summary>
        private int _worktimeroundingid;
        /// <summary>
        /// ActivityXFormCondition's members are not defined here; if never set, the field holds
        /// that enum's 0 value.
        /// </summary>
        private ActivityXFormCondition _condition;
        /// <summary>
        /// fromactivityid and toactivityid both refer to activity rows, with fromactivity and
        /// toactivity as their navigation counterparts.
        /// </summary>
        private int _fromactivityid;
        private int _toactivityid;
        /// <summary>
        /// The only optional link; null leaves the transform without a week schedule.
        /// </summary>
        private System.Nullable<int> _weekscheduleid;
        private worktimerounding _worktimerounding;
        private activity _fromactivity;
        private activity _toactivity;
        private weekschedule _weekschedule;
        public int activityxformid
        {
            get { return _activityxformid; }
            set { this.SetProperty(ref _activityxformid, value, "activityxformid"); }
        }
        public int worktimeroundingid
        {
            get { return _worktimeroundingid; }
            set { this.SetProperty(ref _worktimeroundingid, value, "worktimeroundingid"); }
        }
        public ActivityXFormCondition condition
        {
            get { return _condition; }
            set { this.SetProperty(ref _condition, value, "condition"); }
        }
        public int fromactivityid
        {
            get { return _fromactivityid; }
            set { this.SetProperty(ref _fromactivityid, value, "fromactivityid"); }
        }
        public int toactivityid
        {
            get { return _toactivityid; }
            set { this.SetProperty(ref _toactivityid, value, "toactivityid"); }
        }
        public System.Nullable<int> weekscheduleid
        {
            get { return _weekscheduleid; }
            set { this.SetProperty(ref _weekscheduleid, value, "weekscheduleid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual worktimerounding worktimerounding
        {
            get { return _worktimerounding; }
            set { this.SetProperty(ref _worktimerounding, value, "worktimerounding"); }
        }
        public virtual activity fromactivity
        {
            get { return _fromactivity; }
            set { this.SetProperty(ref _fromactivity, value, "fromactivity"); }
        }
        public virtual activity toactivity
        {
            get { return _toactivity; }
            set { this.SetProperty(ref _toactivity, value, "toactivity"); }
        }
        public virtual weekschedule weekschedule
        {
            get { return _weekschedule; }
            set { this.SetProperty(ref _weekschedule, value, "weekschedule"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(activityxform other)
        {
            // Compares only activityxformid; a null other throws NullReferenceException.
            return activityxformid == other.activityxformid;
        }
    
        public Expression<Func<activityxform, bool>> GetKeyComparer()
        {
            // Captures this instance, so activityxformid is read when the expression runs or is
            // translated.
            return other => activityxformid == other.activityxformid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
