/*
 * Stores an advanced schedule as an id and a name, with no navigation properties, and identity
 * rests on advancedscheduleid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class advancedschedule : BaseModel, IKeyEquatable<advancedschedule>, IComparableByKey<advancedschedule> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// The key compared by KeyEquals and GetKeyComparer, so two schedules with the same name
        /// but different ids are not equal.
        /// </summary>
        private int _advancedscheduleid;
        private string _name;
        public int advancedscheduleid
        {
            get { return _advancedscheduleid; }
            set { this.SetProperty(ref _advancedscheduleid, value, "advancedscheduleid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(advancedschedule other)
        {
            return advancedscheduleid == other.advancedscheduleid;
        }
    
        public Expression<Func<advancedschedule, bool>> GetKeyComparer()
        {
            // Captures this instance, so advancedscheduleid is read when the expression runs or is
            // translated, not when it is built.
            return other => advancedscheduleid == other.advancedscheduleid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
