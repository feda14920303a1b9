/*
 * Holds one named integer value for a person as a person id, a name and a value, with a reference
 * to the person. Identity is personid plus intname, so records for one person are told apart by
 * their names.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personint : BaseModel, IKeyEquatable<personint>, IComparableByKey<personint> 
    {
        #region Primitive Properties
    
        private int _personid;
        private string _intname;
        private int _intvalue;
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
        public string intname
        {
            get
            {
                return _intname;
            }
            set
            {
                this.SetProperty(ref _intname, value, "intname");
            }
        }
        public int intvalue
        {
            get
            {
                return _intvalue;
            }
            set
            {
                this.SetProperty(ref _intvalue, value, "intvalue");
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
    
        public bool KeyEquals(personint other)
        {
            // intvalue plays no part, so person 1 with name "n" set to 10 equals person 1 with
            // name "n" set to 20. Names compare ordinally and case-sensitively, and a null other
            // throws NullReferenceException.
            return personid == other.personid && intname == other.intname;
        }
    
        public Expression<Func<personint, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && intname == other.intname;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
