/*
 * A district with its own id, an externalid and a name, with no navigations. Equality and lookups
 * use districtid, not externalid.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class district : BaseModel, IKeyEquatable<district>, IComparableByKey<district> 
    {
        #region Primitive Properties
    
        private int _districtid;
        /// <summary>
        /// A number separate from districtid. Two districts may carry the same externalid and still
        /// differ by key.
        /// </summary>
        private int _externalid;
        private string _name;
        public int districtid
        {
            get { return _districtid; }
            set { this.SetProperty(ref _districtid, value, "districtid"); }
        }
        public int externalid
        {
            get { return _externalid; }
            set { this.SetProperty(ref _externalid, value, "externalid"); }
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
        /// Compares districtid only. For example, districts 4 and 5 with the same externalid are
        /// not key-equal. other must not be null.
        /// </summary>
        public bool KeyEquals(district other)
        {
            return districtid == other.districtid;
        }
    
        /// <summary>
        /// Expression form of KeyEquals for queries.
        /// </summary>
        public Expression<Func<district, bool>> GetKeyComparer()
        {
            return other => districtid == other.districtid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
