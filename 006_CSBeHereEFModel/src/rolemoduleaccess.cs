/*
 * Records a role's access to one module by name, with a numeric access level and a sub-item access
 * type, and holds the rolecontrolaccess rows that name individual controls. The key is roleid plus
 * modulename, which the child rows repeat as the first two parts of their own key. The constructor
 * gives rolecontrolaccesses an empty HashSet so controls can be added at once.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class rolemoduleaccess : BaseModel, IKeyEquatable<rolemoduleaccess>, IComparableByKey<rolemoduleaccess> 
    {
        public rolemoduleaccess()
        {
            this.rolecontrolaccesses = new HashSet<rolecontrolaccess>();
        }
    
        #region Primitive Properties
    
        private int _roleid;
        private string _modulename;
        /// <summary>
        /// Stored as a 16-bit short, so it holds -32768 to 32767. This class gives the values no
        /// meaning and does not limit them.
        /// </summary>
        private short _accesslevel;
        private SubItemAccessType _subitemaccesstype;
        private role _role;
        private ICollection<rolecontrolaccess> _rolecontrolaccesses;
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public string modulename
        {
            get { return _modulename; }
            set { this.SetProperty(ref _modulename, value, "modulename"); }
        }
        public short accesslevel
        {
            get { return _accesslevel; }
            set { this.SetProperty(ref _accesslevel, value, "accesslevel"); }
        }
        public SubItemAccessType subitemaccesstype
        {
            get { return _subitemaccesstype; }
            set { this.SetProperty(ref _subitemaccesstype, value, "subitemaccesstype"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual role role
        {
            get { return _role; }
            set { this.SetProperty(ref _role, value, "role"); }
        }
        public virtual ICollection<rolecontrolaccess> rolecontrolaccesses
        {
            get { return _rolecontrolaccesses; }
            set { this.SetProperty(ref _rolecontrolaccesses, value, "rolecontrolaccesses"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(rolemoduleaccess other)
        {
            // Module names compare by string ==, which is ordinal and case-sensitive, so "Reports"
            // and "reports" are different keys. A null other throws NullReferenceException.
            return roleid == other.roleid && modulename == other.modulename;
        }
    
        /// <summary>
        /// Reads this instance's roleid and modulename when the expression is evaluated.
        /// </summary>
        public Expression<Func<rolemoduleaccess, bool>> GetKeyComparer()
        {
            return other => roleid == other.roleid && modulename == other.modulename;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
