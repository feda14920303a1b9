/*
 * Records one hand-made change to a person's passes: the person it is for, who made it and when,
 * the kind of change, its time span, and the duty, area and activity it concerns. An optional
 * presauthid links the change to an authorization. Two navigations of type person, person2 and
 * person1, stand for the changed person and the author. Each setter passes through BaseModel's
 * SetProperty with the property name, and the row is keyed by worktimechangeid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A change of a person's (person2) passes made by hand by person1; it waits for an authorization
    /// (presauth) unless the rights of its author make one needless.
    /// </summary>
    public class worktimechange : BaseModel, IKeyEquatable<worktimechange>, IComparableByKey<worktimechange> 
    {
        #region Primitive Properties
    
        private int _worktimechangeid;
        /// <summary>
        /// Nullable, like madeby, so a row can exist without either person id set.
        /// </summary>
        private System.Nullable<int> _personid;
        private System.Nullable<int> _madeby;
        /// <summary>
        /// Non-nullable, unlike the ids around it. A new instance holds DateTime.MinValue until it
        /// is set.
        /// </summary>
        private System.DateTime _madeat;
        /// <summary>
        /// Enum value. A new instance holds the enum's zero value until it is set.
        /// </summary>
        private WorkTimeChangeType _changetype;
        private System.DateTime _startdatetime;
        /// <summary>
        /// startdatetime is required but enddatetime is nullable, so a change can be stored with an
        /// open end.
        /// </summary>
        private System.Nullable<System.DateTime> _enddatetime;
        /// <summary>
        /// The duty, area and activity ids are all nullable, so a change need not name any of them.
        /// </summary>
        private System.Nullable<int> _persondutyid;
        private System.Nullable<int> _areaid;
        private System.Nullable<int> _activityid;
        private string _note;
        /// <summary>
        /// Null when the change is not linked to an authorization row.
        /// </summary>
        private System.Nullable<int> _presauthid;
        /// <summary>
        /// Both person navigations share one type. Which one is the author is given by the type
        /// comment, not by the names.
        /// </summary>
        private person _person2;
        private person _person1;
        private presenceauthorization _presauth;
        private personduty _personduty;
        private area _area;
        private activity _activity;
        public int worktimechangeid
        {
            get { return _worktimechangeid; }
            set { this.SetProperty(ref _worktimechangeid, value, "worktimechangeid"); }
        }
        public System.Nullable<int> personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public System.Nullable<int> madeby
        {
            get { return _madeby; }
            set { this.SetProperty(ref _madeby, value, "madeby"); }
        }
        public System.DateTime madeat
        {
            get { return _madeat; }
            set { this.SetProperty(ref _madeat, value, "madeat"); }
        }
        public WorkTimeChangeType changetype
        {
            get { return _changetype; }
            set { this.SetProperty(ref _changetype, value, "changetype"); }
        }
        public System.DateTime startdatetime
        {
            get { return _startdatetime; }
            set { this.SetProperty(ref _startdatetime, value, "startdatetime"); }
        }
        public System.Nullable<System.DateTime> enddatetime
        {
            get { return _enddatetime; }
            set { this.SetProperty(ref _enddatetime, value, "enddatetime"); }
        }
        public System.Nullable<int> persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public System.Nullable<int> areaid
        {
            get { return _areaid; }
            set { this.SetProperty(ref _areaid, value, "areaid"); }
        }
        public System.Nullable<int> activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public string note
        {
            get { return _note; }
            set { this.SetProperty(ref _note, value, "note"); }
        }
        public System.Nullable<int> presauthid
        {
            get { return _presauthid; }
            set { this.SetProperty(ref _presauthid, value, "presauthid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person2
        {
            get { return _person2; }
            set { this.SetProperty(ref _person2, value, "person2"); }
        }
        public virtual person person1
        {
            get { return _person1; }
            set { this.SetProperty(ref _person1, value, "person1"); }
        }
        public virtual presenceauthorization presauth
        {
            get { return _presauth; }
            set { this.SetProperty(ref _presauth, value, "presauth"); }
        }
        public virtual personduty personduty
        {
            get { return _personduty; }
            set { this.SetProperty(ref _personduty, value, "personduty"); }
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
    
        public bool KeyEquals(worktimechange other)
        {
            // Only worktimechangeid is compared. other must not be null.
            return worktimechangeid == other.worktimechangeid;
        }
    
        public Expression<Func<worktimechange, bool>> GetKeyComparer()
        {
            // Expression form of the key test, reading worktimechangeid from this instance when it
            // is evaluated.
            return other => worktimechangeid == other.worktimechangeid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
