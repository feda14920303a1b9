/*
 * Holds one link between a person settings set and an optional area: its own id, the set number
 * pssetnr and a nullable area id. It also keeps references to the area and the settings set.
 * Identity is id alone, checked by KeyEquals and by the expression from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personsettingsarea : BaseModel, IKeyEquatable<personsettingsarea>, IComparableByKey<personsettingsarea> 
    {
        #region Primitive Properties
    
        private int _id;
        private int _pssetnr;
        /// <summary>
        /// areaid is nullable, so a row can belong to a settings set without naming any area, and a
        /// null id stays distinct from 0.
        /// </summary>
        private System.Nullable<int> _areaid;
        private area _area;
        private personsettingsset _personsettingsset;
        public int id
        {
            get
            {
                return _id;
            }
            set
            {
                this.SetProperty(ref _id, value, "id");
            }
        }
        public int pssetnr
        {
            get
            {
                return _pssetnr;
            }
            set
            {
                this.SetProperty(ref _pssetnr, value, "pssetnr");
            }
        }
        public System.Nullable<int> areaid
        {
            get
            {
                return _areaid;
            }
            set
            {
                this.SetProperty(ref _areaid, value, "areaid");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Setting area leaves areaid unchanged, and the reverse, and nothing here links
        /// personsettingsset to pssetnr.
        /// </summary>
        public virtual area area
        {
            get
            {
                return _area;
            }
            set
            {
                this.SetProperty(ref _area, value, "area");
            }
        }
        public virtual personsettingsset personsettingsset
        {
            get
            {
                return _personsettingsset;
            }
            set
            {
                this.SetProperty(ref _personsettingsset, value, "personsettingsset");
            }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// pssetnr and areaid do not take part, so two rows with id 3 are equal even if they point
        /// at different sets or areas. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personsettingsarea other)
        {
            return id == other.id;
        }
    
        public Expression<Func<personsettingsarea, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
