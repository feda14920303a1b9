/*
 * Holds one alias string that points at a person group, kept as the group id plus a reference to
 * the group. Identity is the alias text alone, tested by KeyEquals and by the expression from
 * GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persongroupalias : BaseModel, IKeyEquatable<persongroupalias>, IComparableByKey<persongroupalias> 
    {
        #region Primitive Properties
    
        private string _alias;
        private int _persongroupid;
        private persongroup _persongroup;
        public string alias
        {
            get
            {
                return _alias;
            }
            set
            {
                this.SetProperty(ref _alias, value, "alias");
            }
        }
        public int persongroupid
        {
            get
            {
                return _persongroupid;
            }
            set
            {
                this.SetProperty(ref _persongroupid, value, "persongroupid");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting persongroup leaves persongroupid unchanged, and the reverse.
        /// </summary>
        public virtual persongroup persongroup
        {
            get
            {
                return _persongroup;
            }
            set
            {
                this.SetProperty(ref _persongroup, value, "persongroup");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(persongroupalias other)
        {
            // persongroupid is not compared, so alias "x" for group 1 equals alias "x" for group
            // 2. The comparison is ordinal and case-sensitive, so "X" and "x" differ, and two null
            // aliases are equal.
            return alias == other.alias;
        }
    
        public Expression<Func<persongroupalias, bool>> GetKeyComparer()
        {
            return other => alias == other.alias;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
