/*
 * A named yes/no value with the name as its key and no navigations. Rows are matched by that name.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A yes/no value kept under a global setting name.
    /// </summary>
    public class globalbit : BaseModel, IKeyEquatable<globalbit>, IComparableByKey<globalbit> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// Name used as the key. globalbitindexer looks rows up by this value.
        /// </summary>
        private string _globalbitid;
        private bool _bitvalue;
        public string globalbitid
        {
            get { return _globalbitid; }
            set { this.SetProperty(ref _globalbitid, value, "globalbitid"); }
        }
        public bool bitvalue
        {
            get { return _bitvalue; }
            set { this.SetProperty(ref _bitvalue, value, "bitvalue"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares names with ordinal, case-sensitive ==, so "Flag" and "flag" are different rows.
        /// other must not be null.
        /// </summary>
        public bool KeyEquals(globalbit other)
        {
            return globalbitid == other.globalbitid;
        }
    
        /// <summary>
        /// Expression form of KeyEquals for queries.
        /// </summary>
        public Expression<Func<globalbit, bool>> GetKeyComparer()
        {
            return other => globalbitid == other.globalbitid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
