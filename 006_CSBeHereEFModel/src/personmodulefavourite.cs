/*
 * Holds one favourite module for a person as the person id, a module name string and a reference
 * to the person. Identity is personid plus modulename, tested by KeyEquals and by the expression
 * from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personmodulefavourite : BaseModel, IKeyEquatable<personmodulefavourite>, IComparableByKey<personmodulefavourite> 
    {
        #region Primitive Properties
    
        private int _personid;
        private string _modulename;
        private person _person;
        public int personid
        {
            get
            {
                return _personid;
            }
            set
            {
                this.SetProperty(ref _personid, value, "personid");
            }
        }
        public string modulename
        {
            get
            {
                return _modulename;
            }
            set
            {
                this.SetProperty(ref _modulename, value, "modulename");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting person does not update personid, nor the reverse.
        /// </summary>
        public virtual person person
        {
            get
            {
                return _person;
            }
            set
            {
                this.SetProperty(ref _person, value, "person");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(personmodulefavourite other)
        {
            // Module names compare ordinally and case-sensitively, so person 2 with "A" and person
            // 2 with "a" are different favourites. Two null names for the same person are equal,
            // and a null other throws NullReferenceException.
            return personid == other.personid && modulename == other.modulename;
        }
    
        public Expression<Func<personmodulefavourite, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && modulename == other.modulename;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
