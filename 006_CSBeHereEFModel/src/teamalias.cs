/*
 * Maps an alias text to a team id, and the alias text is the key.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Another name of a team, as an outside system calls it.
    /// </summary>
    public class teamalias : BaseModel, IKeyEquatable<teamalias>, IComparableByKey<teamalias> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// This is the key field. teamid is not part of the key, so two rows with the same text and
        /// different teams compare equal.
        /// </summary>
        private string _teamalias1;
        private int _teamid;
        private team _team;
        public string teamalias1
        {
            get { return _teamalias1; }
            set { this.SetProperty(ref _teamalias1, value, "teamalias1"); }
        }
        public int teamid
        {
            get { return _teamid; }
            set { this.SetProperty(ref _teamid, value, "teamid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual team team
        {
            get { return _team; }
            set { this.SetProperty(ref _team, value, "team"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// In memory, == on strings is ordinal and case sensitive, and two null aliases compare
        /// equal.
        /// </summary>
        public bool KeyEquals(teamalias other)
        {
            return teamalias1 == other.teamalias1;
        }
    
        /// <summary>
        /// The query provider runs this expression, so the database's collation may decide whether
        /// case matters.
        /// </summary>
        public Expression<Func<teamalias, bool>> GetKeyComparer()
        {
            return other => teamalias1 == other.teamalias1;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
