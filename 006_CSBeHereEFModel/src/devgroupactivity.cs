/*
 * Links a device group to an activity and gives the pair a priority, with a navigation to each
 * side. The key is composite: a row is identified by devicegroupid and activityid together, and
 * priority takes no part in equality.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class devgroupactivity : BaseModel, IKeyEquatable<devgroupactivity>, IComparableByKey<devgroupactivity> 
    {
        #region Primitive Properties
    
        private int _devicegroupid;
        private int _activityid;
        /// <summary>
        /// Not part of the key. Two rows for the same group and activity with different priorities
        /// still count as the same row.
        /// </summary>
        private int _priority;
        private devicegroup _devicegroup;
        private activity _activity;
        public int devicegroupid
        {
            get { return _devicegroupid; }
            set { this.SetProperty(ref _devicegroupid, value, "devicegroupid"); }
        }
        public int activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public int priority
        {
            get { return _priority; }
            set { this.SetProperty(ref _priority, value, "priority"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual devicegroup devicegroup
        {
            get { return _devicegroup; }
            set { this.SetProperty(ref _devicegroup, value, "devicegroup"); }
        }
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Both ids must match. For example, (group 3, activity 7) equals (3, 7) but not (3, 8).
        /// other must not be null.
        /// </summary>
        public bool KeyEquals(devgroupactivity other)
        {
            return devicegroupid == other.devicegroupid && activityid == other.activityid;
        }
    
        /// <summary>
        /// Same two-part test as KeyEquals, built as an expression so it can be used in a query.
        /// Both ids of this instance are read when it is evaluated.
        /// </summary>
        public Expression<Func<devgroupactivity, bool>> GetKeyComparer()
        {
            return other => devicegroupid == other.devicegroupid && activityid == other.activityid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
