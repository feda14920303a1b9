/*
 * Holds one entry in a personsettingsset that refers to a person: its own id, the number of the
 * set it belongs to and the id of the person, with navigations to both; setters go through
 * SetProperty and key equality compares id only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personsettingsperson : BaseModel, IKeyEquatable<personsettingsperson>, IComparableByKey<personsettingsperson> 
    {
        #region Primitive Properties
    
        private int _id;
        /// <summary>
        /// Links the entry to its set; personsettingsset uses this same number as its own key.
        /// </summary>
        private int _pssetnr;
        /// <summary>
        /// Nullable, so an entry may name no person.
        /// </summary>
        private System.Nullable<int> _personid;
        private personsettingsset _personsettingsset;
        private person _person;
        public int id
        {
            get { return _id; }
            set { this.SetProperty(ref _id, value, "id"); }
        }
        public int pssetnr
        {
            get { return _pssetnr; }
            set { this.SetProperty(ref _pssetnr, value, "pssetnr"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personsettingsset personsettingsset
        {
            get { return _personsettingsset; }
            set { this.SetProperty(ref _personsettingsset, value, "personsettingsset"); }
        }
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares id only, so two entries for the same person in the same set still differ when
        /// their ids do.
        /// </summary>
        public bool KeyEquals(personsettingsperson other)
        {
            return id == other.id;
        }
    
        public Expression<Func<personsettingsperson, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
