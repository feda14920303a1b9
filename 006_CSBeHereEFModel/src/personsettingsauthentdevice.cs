/*
 * Holds one link between a person settings set and an optional authent device: its own id, the set
 * number pssetnr and a nullable device id. It also keeps references to the device and the settings
 * set. Identity is id alone, checked in memory by KeyEquals and as an expression tree by
 * GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personsettingsauthentdevice : BaseModel, IKeyEquatable<personsettingsauthentdevice>, IComparableByKey<personsettingsauthentdevice> 
    {
        #region Primitive Properties
    
        private int _id;
        private int _pssetnr;
        /// <summary>
        /// authentdeviceid is nullable, so a row can belong to a settings set with no device named,
        /// and a null id stays distinct from a device id of 0.
        /// </summary>
        private System.Nullable<int> _authentdeviceid;
        private authentdevice _authentdevice;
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
        public System.Nullable<int> authentdeviceid
        {
            get
            {
                return _authentdeviceid;
            }
            set
            {
                this.SetProperty(ref _authentdeviceid, value, "authentdeviceid");
            }
        }
    
        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// Nothing in this class links authentdevice to authentdeviceid or personsettingsset to
        /// pssetnr. Each setter changes only its own field.
        /// </summary>
        public virtual authentdevice authentdevice
        {
            get
            {
                return _authentdevice;
            }
            set
            {
                this.SetProperty(ref _authentdevice, value, "authentdevice");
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
        /// pssetnr and authentdeviceid do not take part, so two rows with id 6 are equal whatever
        /// device each names. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personsettingsauthentdevice other)
        {
            return id == other.id;
        }
    
        public Expression<Func<personsettingsauthentdevice, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
