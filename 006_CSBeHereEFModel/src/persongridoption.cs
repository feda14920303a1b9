/*
 * Holds one saved grid setting for a person: the person id, a grid id string, its own numeric id
 * and a collection of per-column width rows. The constructor assigns an empty collection, so a
 * newly built instance starts with widths set rather than null. Identity is persongridoptionid
 * alone, tested by KeyEquals and by the expression from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class persongridoption : BaseModel, IKeyEquatable<persongridoption>, IComparableByKey<persongridoption> 
    {
        private int _personid;
        private string _gridid;
        private int _persongridoptionid;
        private person _person;
        private ICollection<persongridwidth> _persongridwidths;

        #region Primitive Properties
    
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
        public string gridid
        {
            get
            {
                return _gridid;
            }
            set
            {
                this.SetProperty(ref _gridid, value, "gridid");
            }
        }
        public int persongridoptionid
        {
            get
            {
                return _persongridoptionid;
            }
            set
            {
                this.SetProperty(ref _persongridoptionid, value, "persongridoptionid");
            }
        }
    
        #endregion
        #region Navigation Properties
    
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
        /// <summary>
        /// The setter accepts any ICollection, null included, and replaces the ObservableCollection
        /// put there by the constructor.
        /// </summary>
        public virtual ICollection<persongridwidth> persongridwidths
        {
            get
            {
                return _persongridwidths;
            }
            set
            {
                this.SetProperty(ref _persongridwidths, value, "persongridwidths");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// personid and gridid are not part of the key. Two options for the same person and grid
        /// with different persongridoptionid values therefore count as different, and a null other
        /// throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(persongridoption other)
        {
            return persongridoptionid == other.persongridoptionid;
        }
    
        public Expression<Func<persongridoption, bool>> GetKeyComparer()
        {
            return other => persongridoptionid == other.persongridoptionid;
        }
    
        #endregion
        #region Custom code
    
        public persongridoption()
        {
            // Assigning through the property rather than the field sends the initial collection
            // through SetProperty as well.
            persongridwidths = new System.Collections.ObjectModel.ObservableCollection<persongridwidth>();
        }
    
        #endregion
    }
}
