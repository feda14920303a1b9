/*
 * Holds per-month hour figures for one activity under one person duty, with references to the
 * activity and the person duty. The start figure is always present and the end figure may be
 * missing. Identity is the triple month, persondutyid and activityid. KeyEquals checks it in
 * memory and the expression from GetKeyComparer carries the same test, so the two must change
 * together.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persondutymonthactivitysum : BaseModel, IKeyEquatable<persondutymonthactivitysum>, IComparableByKey<persondutymonthactivitysum> 
    {
        #region Primitive Properties
    
        private System.DateTime _month;
        private int _persondutyid;
        private int _activityid;
        private decimal _monthstarthours;
        /// <summary>
        /// monthendhours is nullable while monthstarthours is not, so a row can exist with a start
        /// figure and no end figure yet.
        /// </summary>
        private System.Nullable<decimal> _monthendhours;
        private activity _activity;
        private personduty _personduty;
        public System.DateTime month
        {
            get
            {
                return _month;
            }
            set
            {
                this.SetProperty(ref _month, value, "month");
            }
        }
        public int persondutyid
        {
            get
            {
                return _persondutyid;
            }
            set
            {
                this.SetProperty(ref _persondutyid, value, "persondutyid");
            }
        }
        public int activityid
        {
            get
            {
                return _activityid;
            }
            set
            {
                this.SetProperty(ref _activityid, value, "activityid");
            }
        }

        public decimal monthstarthours
        {
            get
            {
                return _monthstarthours;
            }
            set
            {
                this.SetProperty(ref _monthstarthours, value, "monthstarthours");
            }
        }
        public System.Nullable<decimal> monthendhours
        {
            get
            {
                return _monthendhours;
            }
            set
            {
                this.SetProperty(ref _monthendhours, value, "monthendhours");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting activity or personduty leaves the matching id untouched, and the reverse.
        /// </summary>
        public virtual activity activity
        {
            get
            {
                return _activity;
            }
            set
            {
                this.SetProperty(ref _activity, value, "activity");
            }
        }
        public virtual personduty personduty
        {
            get
            {
                return _personduty;
            }
            set
            {
                this.SetProperty(ref _personduty, value, "personduty");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// DateTime == compares ticks only and ignores Kind. A month value that carries a time of
        /// day therefore differs from one at midnight of the same day. A null other throws
        /// NullReferenceException.
        /// </summary>
        public bool KeyEquals(persondutymonthactivitysum other)
        {
            return month == other.month && persondutyid == other.persondutyid && activityid == other.activityid;
        }
    
        public Expression<Func<persondutymonthactivitysum, bool>> GetKeyComparer()
        {
            // The captured instance is read when the expression is evaluated, so key changes made
            // after this call are seen.
            return other => month == other.month && persondutyid == other.persondutyid && activityid == other.activityid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
