/*
 * Maps a global setting name to a team: globalteamid names the setting, teamid holds the team's
 * number and team holds the related team object. Equality for these rows rests on the setting name
 * alone, checked in memory by KeyEquals and inside queries by the expression from GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A team kept under a global setting name.
    /// </summary>
    public class globalteam : BaseModel, IKeyEquatable<globalteam>, IComparableByKey<globalteam> 
    {
        #region Primitive Properties
    
        private string _globalteamid;
        private int _teamid;
        private team _team;
        public string globalteamid
        {
            get { return _globalteamid; }
            set { this.SetProperty(ref _globalteamid, value, "globalteamid"); }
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
    
        public bool KeyEquals(globalteam other)
        {
            // other must not be null. A row is equal to itself and to any row with the same name,
            // whichever team each one points at.
            return globalteamid == other.globalteamid;
        }
    
        public Expression<Func<globalteam, bool>> GetKeyComparer()
        {
            return other => globalteamid == other.globalteamid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
