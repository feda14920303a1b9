/*
 * Carries a relocation rule that, as shown, has only an id, with no other data and no navigation
 * links. The id is both the whole state and the key, so KeyEquals and GetKeyComparer reduce to
 * comparing relocationruleid. A null other in KeyEquals throws NullReferenceException.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class relocationrule : BaseModel, IKeyEquatable<relocationrule>, IComparableByKey<relocationrule> 
    {
        #region Primitive Properties
    
        private int _relocationruleid;
        public int relocationruleid
        {
            get { return _relocationruleid; }
            set { this.SetProperty(ref _relocationruleid, value, "relocationruleid"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(relocationrule other)
        {
            return relocationruleid == other.relocationruleid;
        }
    
        public Expression<Func<relocationrule, bool>> GetKeyComparer()
        {
            return other => relocationruleid == other.relocationruleid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
