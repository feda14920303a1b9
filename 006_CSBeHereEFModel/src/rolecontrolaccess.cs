/*
 * Names one control in one module that a role may use, with a link back to the role's
 * module-access row. Its first two key parts, roleid and modulename, are the whole key of
 * rolemoduleaccess, and controlname extends that key. Each control therefore appears once per role
 * and module in key terms.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A control of a module a role may use when its module access is limited.
    /// </summary>
    public class rolecontrolaccess : BaseModel, IKeyEquatable<rolecontrolaccess>, IComparableByKey<rolecontrolaccess> 
    {
        #region Primitive Properties
    
        private int _roleid;
        private string _modulename;
        private string _controlname;
        private rolemoduleaccess _rolemoduleaccess;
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
        public string controlname
        {
            get { return _controlname; }
            set { this.SetProperty(ref _controlname, value, "controlname"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual rolemoduleaccess rolemoduleaccess
        {
            get { return _rolemoduleaccess; }
            set { this.SetProperty(ref _rolemoduleaccess, value, "rolemoduleaccess"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(rolecontrolaccess other)
        {
            // All three parts must match. String == is ordinal and case-sensitive, so "Edit" and
            // "edit" differ, and two null names are equal. A null other throws
            // NullReferenceException.
            return roleid == other.roleid && modulename == other.modulename && controlname == other.controlname;
        }
    
        /// <summary>
        /// Applies the same three-part test as an expression tree, reading this instance's values
        /// at evaluation time.
        /// </summary>
        public Expression<Func<rolecontrolaccess, bool>> GetKeyComparer()
        {
            return other => roleid == other.roleid && modulename == other.modulename && controlname == other.controlname;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
