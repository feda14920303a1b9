/*
 * Holds one row that links a person duty and a week schedule to two activities, a from activity
 * and a to activity. Each link is kept both as an integer id and as an object reference. Every
 * setter hands its backing field and its own name to SetProperty from BaseModel instead of
 * assigning directly. Identity rests on pdactxformid alone. KeyEquals tests it in memory and
 * GetKeyComparer returns the same test as an expression tree, so the two must change together.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personduty_activityxform : BaseModel, IKeyEquatable<personduty_activityxform>, IComparableByKey<personduty_activityxform> 
    {
        #region Primitive Properties
    
        private int _persondutyid;
        /// <summary>
        /// pdactxformid is the only field either key method reads. The four other ids and the
        /// references play no part in equality.
        /// </summary>
        private int _pdactxformid;
        private int _fromactivityid;
        private int _weekscheduleid;
        private int _toactivityid;
        private activity _fromactivity;
        private activity _toactivity;
        private personduty _personduty;
        private weekschedule _weekschedule;
        public int persondutyid
        {
            get
            {
                return _persondutyid;
            }
            set
            {
                // The property name is passed as a string literal that the compiler does not
                // check, so renaming a property means renaming the literal too.
                this.SetProperty(ref _persondutyid, value, "persondutyid");
            }
        }
        public int pdactxformid
        {
            get
            {
                return _pdactxformid;
            }
            set
            {
                this.SetProperty(ref _pdactxformid, value, "pdactxformid");
            }
        }
        public int fromactivityid
        {
            get
            {
                return _fromactivityid;
            }
            set
            {
                this.SetProperty(ref _fromactivityid, value, "fromactivityid");
            }
        }
        public int weekscheduleid
        {
            get
            {
                return _weekscheduleid;
            }
            set
            {
                this.SetProperty(ref _weekscheduleid, value, "weekscheduleid");
            }
        }
        public int toactivityid
        {
            get
            {
                return _toactivityid;
            }
            set
            {
                this.SetProperty(ref _toactivityid, value, "toactivityid");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Nothing in this class ties fromactivity to fromactivityid, or toactivity to
        /// toactivityid. Setting one leaves the other as it was, so callers must keep them in step.
        /// </summary>
        public virtual activity fromactivity
        {
            get
            {
                return _fromactivity;
            }
            set
            {
                this.SetProperty(ref _fromactivity, value, "fromactivity");
            }
        }
        public virtual activity toactivity
        {
            get
            {
                return _toactivity;
            }
            set
            {
                this.SetProperty(ref _toactivity, value, "toactivity");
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
        public virtual weekschedule weekschedule
        {
            get
            {
                return _weekschedule;
            }
            set
            {
                this.SetProperty(ref _weekschedule, value, "weekschedule");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// other is dereferenced without a check, so a null argument throws NullReferenceException.
        /// Two rows with pdactxformid 7 are equal even if every other field differs.
        /// </summary>
        public bool KeyEquals(personduty_activityxform other)
        {
            return pdactxformid == other.pdactxformid;
        }
    
        public Expression<Func<personduty_activityxform, bool>> GetKeyComparer()
        {
            // The lambda captures this instance, so pdactxformid is read when the expression is
            // evaluated, not when GetKeyComparer is called.
            return other => pdactxformid == other.pdactxformid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
