/*
 * Stores one named rounding rule: step lengths for rounding arrivals and leaves, when and how long
 * a pause is created and which activity it uses. It also holds the set of activity transformations
 * that belong to the rule. All four TimeSpan settings are nullable, so each part of the rule can
 * be left unset on its own. The constructor fills activityxforms with an empty HashSet so that
 * code can add to it at once on a new instance, and the rule is keyed by worktimeroundingid.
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
    /// How presences are rounded (arrival up to a multiple of roundstart, leave down to one of roundend),
    /// when a pause of activity is made (after createpause_after, createpause_length long) and which
    /// activities are turned into others.
    /// </summary>
    public class worktimerounding : BaseModel, IKeyEquatable<worktimerounding>, IComparableByKey<worktimerounding> 
    {
        /// <summary>
        /// Starts activityxforms as an empty set rather than null. A new rule then reports no
        /// transformations instead of throwing on Add or enumeration.
        /// </summary>
        public worktimerounding()
        {
            this.activityxforms = new HashSet<activityxform>();
        }
    
        #region Primitive Properties
    
        private int _worktimeroundingid;
        private string _name;
        /// <summary>
        /// Rounding step for arrivals; null leaves arrival rounding unset, and roundend is the same
        /// for leaves.
        /// </summary>
        private System.Nullable<System.TimeSpan> _roundstart;
        private System.Nullable<System.TimeSpan> _roundend;
        /// <summary>
        /// Pause settings: the pause length and the span after which a pause is made. Either can be
        /// null independently of the other.
        /// </summary>
        private System.Nullable<System.TimeSpan> _createpause_after;
        private System.Nullable<System.TimeSpan> _createpause_length;
        /// <summary>
        /// Nullable activity id. It is the only activity id on this type, and activity is its only
        /// activity navigation.
        /// </summary>
        private System.Nullable<int> _pauseactivityid;
        private activity _activity;
        /// <summary>
        /// Typed as ICollection but filled with a HashSet by the constructor. Adding the same
        /// object twice therefore keeps one entry, unless another collection is assigned through
        /// the setter.
        /// </summary>
        private ICollection<activityxform> _activityxforms;
        public int worktimeroundingid
        {
            get { return _worktimeroundingid; }
            set { this.SetProperty(ref _worktimeroundingid, value, "worktimeroundingid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public System.Nullable<System.TimeSpan> roundstart
        {
            get { return _roundstart; }
            set { this.SetProperty(ref _roundstart, value, "roundstart"); }
        }
        public System.Nullable<System.TimeSpan> roundend
        {
            get { return _roundend; }
            set { this.SetProperty(ref _roundend, value, "roundend"); }
        }
        public System.Nullable<System.TimeSpan> createpause_after
        {
            get { return _createpause_after; }
            set { this.SetProperty(ref _createpause_after, value, "createpause_after"); }
        }
        public System.Nullable<System.TimeSpan> createpause_length
        {
            get { return _createpause_length; }
            set { this.SetProperty(ref _createpause_length, value, "createpause_length"); }
        }
        public System.Nullable<int> pauseactivityid
        {
            get { return _pauseactivityid; }
            set { this.SetProperty(ref _pauseactivityid, value, "pauseactivityid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
        public virtual ICollection<activityxform> activityxforms
        {
            get { return _activityxforms; }
            set { this.SetProperty(ref _activityxforms, value, "activityxforms"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(worktimerounding other)
        {
            // Only the id is compared. other must not be null.
            return worktimeroundingid == other.worktimeroundingid;
        }
    
        public Expression<Func<worktimerounding, bool>> GetKeyComparer()
        {
            return other => worktimeroundingid == other.worktimeroundingid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
