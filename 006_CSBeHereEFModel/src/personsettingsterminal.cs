/*
 * Holds one entry in a personsettingsset that refers to a terminal: its own id, the number of its
 * set and an optional terminal id, with navigations to both; setters go through SetProperty and
 * key equality compares id only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personsettingsterminal : BaseModel, IKeyEquatable<personsettingsterminal>, IComparableByKey<personsettingsterminal> 
    {
        #region Primitive Properties
    
        private int _id;
        /// <summary>
        /// Links the entry to its set through the set's key, pssetnr.
        /// </summary>
        private int _pssetnr;
        /// <summary>
        /// Nullable, so an entry may name no terminal.
        /// </summary>
        private System.Nullable<int> _terminalid;
        private personsettingsset _personsettingsset;
        private terminal _terminal;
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
        public System.Nullable<int> terminalid
        {
            get { return _terminalid; }
            set { this.SetProperty(ref _terminalid, value, "terminalid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personsettingsset personsettingsset
        {
            get { return _personsettingsset; }
            set { this.SetProperty(ref _personsettingsset, value, "personsettingsset"); }
        }
        public virtual terminal terminal
        {
            get { return _terminal; }
            set { this.SetProperty(ref _terminal, value, "terminal"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only id counts; two entries for the same terminal in one set remain distinct when their
        /// ids differ, and other must not be null.
        /// </summary>
        public bool KeyEquals(personsettingsterminal other)
        {
            return id == other.id;
        }
    
        /// <summary>
        /// Same test as KeyEquals, as an expression tree around this entry's id.
        /// </summary>
        public Expression<Func<personsettingsterminal, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
