/*
 * Entity for one dated schedule row of a duty: from fromdate on, the duty follows a week schedule
 * or an advanced schedule with an optional reference date. It has its own id, the parent
 * persondutyid and navigations to the duty and both schedule kinds; setters go through SetProperty
 * with the property name. personduty.AssignBaseData matches these rows by fromdate, while
 * KeyEquals and GetKeyComparer use persondutyscheduleid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// The week or advanced schedule a duty follows from fromdate on.
    /// </summary>
    public class persondutyschedule : BaseModel, IKeyEquatable<persondutyschedule>, IComparableByKey<persondutyschedule> 
    {
        #region Primitive Properties
    
        private int _persondutyscheduleid;
        private int _persondutyid;
        private System.DateTime _fromdate;
        /// <summary>
        /// Both schedule ids are nullable, so the class itself lets a row name either, both or
        /// neither; AssignBaseData copies both navigations and the reference date together.
        /// </summary>
        private System.Nullable<int> _weekscheduleid;
        private System.Nullable<int> _advancedscheduleid;
        /// <summary>
        /// Nullable; AssignBaseData copies it in the same step as the two schedule navigations.
        /// </summary>
        private System.Nullable<System.DateTime> _advancedschedulerefdate;
        private personduty _personduty;
        private weekschedule _weekschedule;
        private advancedschedule _advancedschedule;
        public int persondutyscheduleid
        {
            get { return _persondutyscheduleid; }
            set { this.SetProperty(ref _persondutyscheduleid, value, "persondutyscheduleid"); }
        }
        public int persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public System.DateTime fromdate
        {
            get { return _fromdate; }
            set { this.SetProperty(ref _fromdate, value, "fromdate"); }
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
        public System.Nullable<System.DateTime> advancedschedulerefdate
        {
            get { return _advancedschedulerefdate; }
            set { this.SetProperty(ref _advancedschedulerefdate, value, "advancedschedulerefdate"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personduty personduty
        {
            get { return _personduty; }
            set { this.SetProperty(ref _personduty, value, "personduty"); }
        }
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
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares persondutyscheduleid only, so two unsaved rows (both id 0) are key-equal even
        /// with different fromdate values; AssignBaseData matches by fromdate instead.
        /// </summary>
        public bool KeyEquals(persondutyschedule other)
        {
            return persondutyscheduleid == other.persondutyscheduleid;
        }
    
        /// <summary>
        /// Expression form of KeyEquals; the lambda captures this and reads its id when the
        /// predicate runs.
        /// </summary>
        public Expression<Func<persondutyschedule, bool>> GetKeyComparer()
        {
            return other => persondutyscheduleid == other.persondutyscheduleid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
