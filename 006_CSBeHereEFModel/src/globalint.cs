/*
 * Holds one integer setting as an entity row: a string key that names the setting and the int
 * value stored under it. Each setter passes its value to the base class's SetProperty. KeyEquals
 * and GetKeyComparer match two rows by the key alone, the first in memory and the second as an
 * expression for queries.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A number kept under a global setting name.
    /// </summary>
    public class globalint : BaseModel, IKeyEquatable<globalint>, IComparableByKey<globalint> 
    {
        #region Primitive Properties
    
        private string _globalintid;
        private int _intvalue;
        public string globalintid
        {
            get { return _globalintid; }
            set { this.SetProperty(ref _globalintid, value, "globalintid"); }
        }
        public int intvalue
        {
            get { return _intvalue; }
            set { this.SetProperty(ref _intvalue, value, "intvalue"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// The string comparison is ordinal, so keys that differ only in case don't match. Two rows
        /// with null keys count as equal, and other must not be null.
        /// </summary>
        public bool KeyEquals(globalint other)
        {
            return globalintid == other.globalintid;
        }
    
        public Expression<Func<globalint, bool>> GetKeyComparer()
        {
            return other => globalintid == other.globalintid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
