/*
 * Stores one date range for a role, given by roleid and a role navigation link, in which the role
 * holders' vacations are kept. Each range has its own id as key, so a role can own several ranges,
 * and two ranges with identical dates stay distinct if their ids differ.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A date range in which the vacations of the role's holders are kept.
    /// </summary>
    public class role_keepvacationintervals : BaseModel, IKeyEquatable<role_keepvacationintervals>, IComparableByKey<role_keepvacationintervals> 
    {
        #region Primitive Properties
    
        private int _id;
        private int _roleid;
        /// <summary>
        /// Both bounds are non-nullable DateTime values that default to DateTime.MinValue. The
        /// setters do not check that keepvacationsfrom is not after keepvacationsto.
        /// </summary>
        private System.DateTime _keepvacationsfrom;
        private System.DateTime _keepvacationsto;
        private role _role;
        public int id
        {
            get { return _id; }
            set { this.SetProperty(ref _id, value, "id"); }
        }
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public System.DateTime keepvacationsfrom
        {
            get { return _keepvacationsfrom; }
            set { this.SetProperty(ref _keepvacationsfrom, value, "keepvacationsfrom"); }
        }
        public System.DateTime keepvacationsto
        {
            get { return _keepvacationsto; }
            set { this.SetProperty(ref _keepvacationsto, value, "keepvacationsto"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual role role
        {
            get { return _role; }
            set { this.SetProperty(ref _role, value, "role"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares id only and ignores roleid and the dates. A null other throws
        /// NullReferenceException.
        /// </summary>
        public bool KeyEquals(role_keepvacationintervals other)
        {
            return id == other.id;
        }
    
        /// <summary>
        /// Reads this instance's id when the expression is evaluated.
        /// </summary>
        public Expression<Func<role_keepvacationintervals, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
