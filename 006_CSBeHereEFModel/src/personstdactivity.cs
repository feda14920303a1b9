/*
 * Holds one person's standard activity within one activity category as three ids plus their
 * navigation links, and each write goes through the base class's SetProperty with the property's
 * name. Identity rests on the person and the category only, so activityid is payload. A person
 * therefore has at most one standard activity per category in key terms, and changing the activity
 * keeps the row's identity.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// The standard activity of a person in one activity category.
    /// </summary>
    public class personstdactivity : BaseModel, IKeyEquatable<personstdactivity>, IComparableByKey<personstdactivity> 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _actcatid;
        private int _activityid;
        private person _person;
        private activitycategory _activitycategory;
        private activity _activity;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public int actcatid
        {
            get { return _actcatid; }
            set { this.SetProperty(ref _actcatid, value, "actcatid"); }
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
        public virtual activitycategory activitycategory
        {
            get { return _activitycategory; }
            set { this.SetProperty(ref _activitycategory, value, "activitycategory"); }
        }
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only personid and actcatid, so (5, 2, activity 7) and (5, 2, activity 9) are
        /// key-equal. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(personstdactivity other)
        {
            return personid == other.personid && actcatid == other.actcatid;
        }
    
        /// <summary>
        /// Returns an expression tree rather than a delegate, so it can be passed to
        /// IQueryable.Where. It reads this instance's key properties when it is evaluated, not when
        /// it is built, so later changes to personid or actcatid change what it matches.
        /// </summary>
        public Expression<Func<personstdactivity, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && actcatid == other.actcatid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
