/*
 * Records one add-in by name only, with the name serving as its key instead of a numeric id.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// An add-in the licence allows.
    /// </summary>
    public class addin : BaseModel, IKeyEquatable<addin>, IComparableByKey<addin> 
    {
        #region Primitive Properties
    
        private string _name;
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(addin other)
        {
            // Uses string ==, which is ordinal and case-sensitive, so "X" and "x" are different
            // add-ins. Two null names count as equal, and a null other throws
            // NullReferenceException.
            return name == other.name;
        }
    
        public Expression<Func<addin, bool>> GetKeyComparer()
        {
            return other => name == other.name;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
