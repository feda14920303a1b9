/*
 * Links two roles with a relation type, keyed by all three values together. Each setter passes the
 * new value and the property's name to SetProperty. The two id properties sit beside role
 * navigation properties that are set separately, so setting one does not change the other.
 * KeyEquals and GetKeyComparer test the same three fields, the first in memory and the second as
 * an expression tree for a query.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// What the holders of masterrole may do with the holders of relatedrole.
    /// </summary>
    public class rolerole : BaseModel, IKeyEquatable<rolerole>, IComparableByKey<rolerole> 
    {
        #region Primitive Properties
    
        private int _masterroleid;
        private int _relatedroleid;
        private RelationType _relationtype;
        private role _masterrole;
        private role _relatedrole;
        public int masterroleid
        {
            get { return _masterroleid; }
            set { this.SetProperty(ref _masterroleid, value, "masterroleid"); }
        }
        public int relatedroleid
        {
            get { return _relatedroleid; }
            set { this.SetProperty(ref _relatedroleid, value, "relatedroleid"); }
        }
        public RelationType relationtype
        {
            get { return _relationtype; }
            set { this.SetProperty(ref _relationtype, value, "relationtype"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual role masterrole
        {
            get { return _masterrole; }
            set { this.SetProperty(ref _masterrole, value, "masterrole"); }
        }
        public virtual role relatedrole
        {
            get { return _relatedrole; }
            set { this.SetProperty(ref _relatedrole, value, "relatedrole"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Both role ids and the relation type must match, so the same pair of roles with a
        /// different relation type is a different key. A null other throws, because it is read
        /// without a check.
        /// </summary>
        public bool KeyEquals(rolerole other)
        {
            return masterroleid == other.masterroleid && relatedroleid == other.relatedroleid && relationtype == other.relationtype;
        }
    
        /// <summary>
        /// The lambda reads this instance's key when it is evaluated, not when it is built.
        /// </summary>
        public Expression<Func<rolerole, bool>> GetKeyComparer()
        {
            return other => masterroleid == other.masterroleid && relatedroleid == other.relatedroleid && relationtype == other.relationtype;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
