/*
 * Entity for one row that pairs a person with an activity. It is keyed by both ids and has
 * navigations to the person and the activity. Every setter passes its backing field and the
 * property name to SetProperty from BaseModel. KeyEquals tests the key in memory, and
 * GetKeyComparer returns the same test as a predicate expression.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Activities a person may use (view), through the roles he holds.
    /// </summary>
    public class person_allactivities : BaseModel, IKeyEquatable<person_allactivities>, IComparableByKey<person_allactivities> 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _activityid;
        private person _person;
        private activity _activity;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public int activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// True when both personid and activityid match; a null other throws
        /// NullReferenceException.
        /// </summary>
        public bool KeyEquals(person_allactivities other)
        {
            return personid == other.personid && activityid == other.activityid;
        }
    
        /// <summary>
        /// The lambda captures this, so personid and activityid are read from this instance when
        /// the predicate runs, not copied at this call.
        /// </summary>
        public Expression<Func<person_allactivities, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && activityid == other.activityid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
