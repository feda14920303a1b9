/*
 * Holds the pairing of one person duty with one activity, together with two optional fund amounts.
 * The linked records are kept as integer ids plus object references. Identity is the pair
 * persondutyid and activityid, tested in memory by KeyEquals and as an expression tree by
 * GetKeyComparer; both must stay in step. Setters route through SetProperty with their own names
 * as string literals.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persondutyactivity : BaseModel, IKeyEquatable<persondutyactivity>, IComparableByKey<persondutyactivity> 
    {
        #region Primitive Properties
    
        private int _persondutyid;
        private int _activityid;
        /// <summary>
        /// Both fund amounts are nullable decimals, so an unset amount stays distinct from an
        /// amount of zero.
        /// </summary>
        private System.Nullable<decimal> _firstyearfund;
        private System.Nullable<decimal> _nextyearfund;
        private activity _activity;
        private personduty _personduty;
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
    
        public System.Nullable<decimal> firstyearfund
        {
            get
            {
                return _firstyearfund;
            }
            set
            {
                this.SetProperty(ref _firstyearfund, value, "firstyearfund");
            }
        }
        public System.Nullable<decimal> nextyearfund
        {
            get
            {
                return _nextyearfund;
            }
            set
            {
                this.SetProperty(ref _nextyearfund, value, "nextyearfund");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting activity does not change activityid, nor the reverse, and the same holds for
        /// personduty and persondutyid. Nothing in this class keeps them in step.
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
        /// Both ids must match. Duty 3 with activity 8 equals another duty 3 with activity 8
        /// whatever their fund amounts, but not duty 3 with activity 9. A null other throws
        /// NullReferenceException.
        /// </summary>
        public bool KeyEquals(persondutyactivity other)
        {
            return persondutyid == other.persondutyid && activityid == other.activityid;
        }
    
        public Expression<Func<persondutyactivity, bool>> GetKeyComparer()
        {
            return other => persondutyid == other.persondutyid && activityid == other.activityid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
