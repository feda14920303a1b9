/*
 * Holds one named list owned by a person, keyed by pssetnr, together with its entries, split into
 * five collections by what they refer to: people, teams, groups of people, authentication devices
 * and terminals. The person, team, group and terminal entry classes each carry a pssetnr pointing
 * back to their set. Setters go through SetProperty, and key equality compares pssetnr only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A named list a person keeps in a module (checked people, devices...).
    /// </summary>
    public class personsettingsset : BaseModel, IKeyEquatable<personsettingsset>, IComparableByKey<personsettingsset> 
    {
        /// <summary>
        /// Fills all five entry collections with empty HashSets, so a new set can take entries at
        /// once without null checks; the setters can still swap in other collections.
        /// </summary>
        public personsettingsset()
        {
            this.personsettingspersons = new HashSet<personsettingsperson>();
            this.personsettingsteams = new HashSet<personsettingsteam>();
            this.personsettingspersongroups = new HashSet<personsettingspersongroup>();
            this.personsettingsauthentdevices = new HashSet<personsettingsauthentdevice>();
            this.personsettingsterminals = new HashSet<personsettingsterminal>();
        }
    
        #region Primitive Properties
    
        /// <summary>
        /// The set's key; entries store this number in their own pssetnr to say which set they
        /// belong to.
        /// </summary>
        private int _pssetnr;
        /// <summary>
        /// Not nullable, unlike the ids on entries: every set carries an owner id, and a new set
        /// holds 0 until one is given.
        /// </summary>
        private int _personid;
        /// <summary>
        /// Nothing here rejects an empty, null or repeated name.
        /// </summary>
        private string _pssetname;
        private person _person;
        private ICollection<personsettingsperson> _personsettingspersons;
        private ICollection<personsettingsteam> _personsettingsteams;
        private ICollection<personsettingspersongroup> _personsettingspersongroups;
        private ICollection<personsettingsauthentdevice> _personsettingsauthentdevices;
        private ICollection<personsettingsterminal> _personsettingsterminals;
        public int pssetnr
        {
            get { return _pssetnr; }
            set { this.SetProperty(ref _pssetnr, value, "pssetnr"); }
        }
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public string pssetname
        {
            get { return _pssetname; }
            set { this.SetProperty(ref _pssetname, value, "pssetname"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual ICollection<personsettingsperson> personsettingspersons
        {
            get { return _personsettingspersons; }
            set { this.SetProperty(ref _personsettingspersons, value, "personsettingspersons"); }
        }
        public virtual ICollection<personsettingsteam> personsettingsteams
        {
            get { return _personsettingsteams; }
            set { this.SetProperty(ref _personsettingsteams, value, "personsettingsteams"); }
        }
        public virtual ICollection<personsettingspersongroup> personsettingspersongroups
        {
            get { return _personsettingspersongroups; }
            set { this.SetProperty(ref _personsettingspersongroups, value, "personsettingspersongroups"); }
        }
        public virtual ICollection<personsettingsauthentdevice> personsettingsauthentdevices
        {
            get { return _personsettingsauthentdevices; }
            set { this.SetProperty(ref _personsettingsauthentdevices, value, "personsettingsauthentdevices"); }
        }
        public virtual ICollection<personsettingsterminal> personsettingsterminals
        {
            get { return _personsettingsterminals; }
            set { this.SetProperty(ref _personsettingsterminals, value, "personsettingsterminals"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares pssetnr only, so sets with the same number are equal even with different names
        /// or owners; other must not be null.
        /// </summary>
        public bool KeyEquals(personsettingsset other)
        {
            return pssetnr == other.pssetnr;
        }
    
        /// <summary>
        /// As KeyEquals, but as an expression tree with this set's pssetnr captured, fit to filter
        /// a query of sets.
        /// </summary>
        public Expression<Func<personsettingsset, bool>> GetKeyComparer()
        {
            return other => pssetnr == other.pssetnr;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
