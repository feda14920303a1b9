/*
 * Holds one month of work figures for a person duty: a required start count in minutes, an
 * optional end count, a free-text note and a reference to the person duty. Identity is
 * persondutyid plus month. KeyEquals checks it in memory and GetKeyComparer returns the same test
 * as an expression tree.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persondutymonthworksum : BaseModel, IKeyEquatable<persondutymonthworksum>, IComparableByKey<persondutymonthworksum> 
    {
        #region Primitive Properties
    
        private int _persondutyid;
        private System.DateTime _month;
        private string _note;
        /// <summary>
        /// The minute counts are ints, not decimal hours. monthendminutes is nullable, so a month
        /// can hold a start count before its end count is set.
        /// </summary>
        private int _monthstartminutes;
        private System.Nullable<int> _monthendminutes;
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
        public string note
        {
            get
            {
                return _note;
            }
            set
            {
                this.SetProperty(ref _note, value, "note");
            }
        }
        public int monthstartminutes
        {
            get
            {
                return _monthstartminutes;
            }
            set
            {
                this.SetProperty(ref _monthstartminutes, value, "monthstartminutes");
            }
        }
        public System.Nullable<int> monthendminutes
        {
            get
            {
                return _monthendminutes;
            }
            set
            {
                this.SetProperty(ref _monthendminutes, value, "monthendminutes");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting personduty leaves persondutyid untouched, and the reverse, so callers keep both
        /// in step.
        /// </summary>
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
    
        public bool KeyEquals(persondutymonthworksum other)
        {
            // The note, the minutes and the reference play no part, so two rows for duty 4 in the
            // same month are equal whatever their notes say. month is compared by ticks, ignoring
            // Kind, and a null other throws NullReferenceException.
            return persondutyid == other.persondutyid && month == other.month;
        }
    
        public Expression<Func<persondutymonthworksum, bool>> GetKeyComparer()
        {
            return other => persondutyid == other.persondutyid && month == other.month;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
