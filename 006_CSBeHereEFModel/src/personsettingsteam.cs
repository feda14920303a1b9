/*
 * Holds one entry in a personsettingsset that refers to a team: its own id, the number of its set
 * and an optional team id, with navigations to both; setters go through SetProperty and key
 * equality compares id only.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class personsettingsteam : BaseModel, IKeyEquatable<personsettingsteam>, IComparableByKey<personsettingsteam> 
    {
        #region Primitive Properties
    
        private int _id;
        /// <summary>
        /// Links the entry to its set through the set's key, pssetnr.
        /// </summary>
        private int _pssetnr;
        /// <summary>
        /// Nullable, so an entry may name no team.
        /// </summary>
        private System.Nullable<int> _teamid;
        private personsettingsset _personsettingsset;
        private team _team;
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
        public System.Nullable<int> teamid
        {
            get { return _teamid; }
            set { this.SetProperty(ref _teamid, value, "teamid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual personsettingsset personsettingsset
        {
            get { return _personsettingsset; }
            set { this.SetProperty(ref _personsettingsset, value, "personsettingsset"); }
        }
        public virtual team team
        {
            get { return _team; }
            set { this.SetProperty(ref _team, value, "team"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only id counts; two entries for the same team in one set remain distinct when their ids
        /// differ.
        /// </summary>
        public bool KeyEquals(personsettingsteam other)
        {
            return id == other.id;
        }
    
        /// <summary>
        /// Same test as KeyEquals, as an expression tree around this entry's id.
        /// </summary>
        public Expression<Func<personsettingsteam, bool>> GetKeyComparer()
        {
            return other => id == other.id;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
