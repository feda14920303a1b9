/*
 * An imported holiday with a string id, a single date and a name, with no navigations. Identity is
 * the string id.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Staging row of a holiday imported from outside.
    /// </summary>
    public class externalholiday : BaseModel, IKeyEquatable<externalholiday>, IComparableByKey<externalholiday> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// String key. KeyEquals compares it with ordinal, case-sensitive ==.
        /// </summary>
        private string _id;
        private System.DateTime _dt;
        private string _name;
        public string id
        {
            get { return _id; }
            set { this.SetProperty(ref _id, value, "id"); }
        }
        public System.DateTime dt
        {
            get { return _dt; }
            set { this.SetProperty(ref _dt, value, "dt"); }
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
    
        /// <summary>
        /// Ordinal, case-sensitive comparison of ids. Two null ids are equal. other must not be
        /// null.
        /// </summary>
        public bool KeyEquals(externalholiday other)
        {
            return id == other.id;
        }
    
        /// <summary>
        /// Expression version of KeyEquals for queries.
        /// </summary>
        public Expression<Func<externalholiday, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
