/*
 * Holds the current state of one person: names, team and group ids, the id of the area entered, an
 * activity id and a start time, with navigations to the person, the area and the activity. It is
 * keyed by personid, so there is one state per person, and key equality compares that id alone.
 * Setters go through SetProperty.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Current state of a person (view): the area entered and the activity of the last authentication.
    /// </summary>
    public class personstate : BaseModel, IKeyEquatable<personstate>, IComparableByKey<personstate> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// The key, and also the id of the person the state belongs to.
        /// </summary>
        private int _personid;
        private string _firstname;
        private string _lastname;
        /// <summary>
        /// Not nullable, so every state carries a team id; one never given reads 0.
        /// </summary>
        private int _teamid;
        /// <summary>
        /// This and the next three values may each be null, so code reading them must check
        /// HasValue before use.
        /// </summary>
        private System.Nullable<int> _persongroupid;
        private System.Nullable<int> _toareaid;
        private System.Nullable<int> _activityid;
        private System.Nullable<System.DateTime> _fromtime;
        private person _person;
        private area _area;
        private activity _activity;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public string firstname
        {
            get { return _firstname; }
            set { this.SetProperty(ref _firstname, value, "firstname"); }
        }
        public string lastname
        {
            get { return _lastname; }
            set { this.SetProperty(ref _lastname, value, "lastname"); }
        }
        public int teamid
        {
            get { return _teamid; }
            set { this.SetProperty(ref _teamid, value, "teamid"); }
        }
        public System.Nullable<int> persongroupid
        {
            get { return _persongroupid; }
            set { this.SetProperty(ref _persongroupid, value, "persongroupid"); }
        }
        public System.Nullable<int> toareaid
        {
            get { return _toareaid; }
            set { this.SetProperty(ref _toareaid, value, "toareaid"); }
        }
        public System.Nullable<int> activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public System.Nullable<System.DateTime> fromtime
        {
            get { return _fromtime; }
            set { this.SetProperty(ref _fromtime, value, "fromtime"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual area area
        {
            get { return _area; }
            set { this.SetProperty(ref _area, value, "area"); }
        }
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares personid only, so two state objects for the same person are equal even when
        /// their area, activity or time differ.
        /// </summary>
        public bool KeyEquals(personstate other)
        {
            return personid == other.personid;
        }
    
        /// <summary>
        /// The same test as an expression tree, capturing this state's personid, for filtering a
        /// query of states.
        /// </summary>
        public Expression<Func<personstate, bool>> GetKeyComparer()
        {
            return other => personid == other.personid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
