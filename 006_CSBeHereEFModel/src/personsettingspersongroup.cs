/*
 * Holds one entry in a personsettingsset that refers to a group of people: its own id, the number
 * of its set and the id of the persongroup, with navigations to both; setters go through
 * SetProperty and key equality compares id only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personsettingspersongroup : BaseModel, IKeyEquatable<personsettingspersongroup>, IComparableByKey<personsettingspersongroup> 
    {
        #region Primitive Properties
    
        private int _id;
        /// <summary>
        /// Links the entry to its set, matching the pssetnr key of personsettingsset.
        /// </summary>
        private int _pssetnr;
        /// <summary>
        /// Nullable, so an entry may name no group.
        /// </summary>
        private System.Nullable<int> _persongroupid;
        private personsettingsset _personsettingsset;
        private persongroup _persongroup;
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
        public System.Nullable<int> persongroupid
        {
            get { return _persongroupid; }
            set { this.SetProperty(ref _persongroupid, value, "persongroupid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personsettingsset personsettingsset
        {
            get { return _personsettingsset; }
            set { this.SetProperty(ref _personsettingsset, value, "personsettingsset"); }
        }
        public virtual persongroup persongroup
        {
            get { return _persongroup; }
            set { this.SetProperty(ref _persongroup, value, "persongroup"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only id counts: entries for the same group in the same set are still different when
        /// their ids differ, and pssetnr or persongroupid play no part.
        /// </summary>
        public bool KeyEquals(personsettingspersongroup other)
        {
            return id == other.id;
        }
    
        public Expression<Func<personsettingspersongroup, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
