/*
 * Entity for one row giving a person's access level to a named module, keyed by personid and
 * modulename, with a navigation to the person. Setters route through SetProperty with the property
 * name. KeyEquals and GetKeyComparer ignore accesslevel.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Highest access level of a person to each module (view), through the roles he holds.
    /// </summary>
    public class person_module_accesses : BaseModel, IKeyEquatable<person_module_accesses>, IComparableByKey<person_module_accesses> 
    {
        #region Primitive Properties
    
        private int _personid;
        private string _modulename;
        /// <summary>
        /// A short, so values range from -32768 to 32767.
        /// </summary>
        private short _accesslevel;
        private person _person;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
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
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// modulename uses the C# string ==, which is ordinal and case-sensitive, and two null
        /// names count as equal; a null other throws.
        /// </summary>
        public bool KeyEquals(person_module_accesses other)
        {
            return personid == other.personid && modulename == other.modulename;
        }
    
        /// <summary>
        /// Captures this, so the key values are read when the predicate runs rather than copied
        /// now.
        /// </summary>
        public Expression<Func<person_module_accesses, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && modulename == other.modulename;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
