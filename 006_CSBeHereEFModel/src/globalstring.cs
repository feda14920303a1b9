/*
 * Holds one text setting as an entity row: a string key that names the setting and the text stored
 * under it. KeyEquals compares two loaded rows by that key. GetKeyComparer gives the same test as
 * an expression tree, which a query provider can translate.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A text kept under a global setting name.
    /// </summary>
    public class globalstring : BaseModel, IKeyEquatable<globalstring>, IComparableByKey<globalstring> 
    {
        #region Primitive Properties
    
        private string _globalstringid;
        private string _stringvalue;
        public string globalstringid
        {
            get { return _globalstringid; }
            set { this.SetProperty(ref _globalstringid, value, "globalstringid"); }
        }
        public string stringvalue
        {
            get { return _stringvalue; }
            set { this.SetProperty(ref _stringvalue, value, "stringvalue"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(globalstring other)
        {
            // Only the key counts here: two rows with the same globalstringid but different
            // stringvalue texts are equal.
            return globalstringid == other.globalstringid;
        }
    
        public Expression<Func<globalstring, bool>> GetKeyComparer()
        {
            return other => globalstringid == other.globalstringid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
