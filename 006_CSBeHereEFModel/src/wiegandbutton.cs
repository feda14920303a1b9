/*
 * Describes one button number: whether pressing it sets an activity and whether it sets an area,
 * with the chosen activity, a prevactivity and an area as nullable links. The key is the byte
 * wiegandid, so keys run from 0 to 255. Each set flag is a separate field from the nullable id
 * beside it, and this class does not read either one. Key equality uses wiegandid alone, in memory
 * through KeyEquals and in queries through GetKeyComparer.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// What the activity button with this number on a full RFID reader sets: an activity (instead of
    /// prevactivity) and an area.
    /// </summary>
    public class wiegandbutton : BaseModel, IKeyEquatable<wiegandbutton>, IComparableByKey<wiegandbutton> 
    {
        #region Primitive Properties
    
        /// <summary>
        /// A byte key, from 0 to 255. It is both the button number and the row's identity.
        /// </summary>
        private byte _wiegandid;
        /// <summary>
        /// Starts false on a new instance, like setarea.
        /// </summary>
        private bool _setactivity;
        private System.Nullable<int> _activityid;
        /// <summary>
        /// A second nullable activity id beside activityid. Both point at activity rows, and both
        /// navigations below have the type activity.
        /// </summary>
        private System.Nullable<int> _prevactivityid;
        private bool _setarea;
        /// <summary>
        /// Nullable area id, beside the area navigation property.
        /// </summary>
        private System.Nullable<int> _areaid;
        private activity _activity;
        private activity _prevactivity;
        private area _area;
        public byte wiegandid
        {
            get { return _wiegandid; }
            set { this.SetProperty(ref _wiegandid, value, "wiegandid"); }
        }
        public bool setactivity
        {
            get { return _setactivity; }
            set { this.SetProperty(ref _setactivity, value, "setactivity"); }
        }
        public System.Nullable<int> activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public System.Nullable<int> prevactivityid
        {
            get { return _prevactivityid; }
            set { this.SetProperty(ref _prevactivityid, value, "prevactivityid"); }
        }
        public bool setarea
        {
            get { return _setarea; }
            set { this.SetProperty(ref _setarea, value, "setarea"); }
        }
        public System.Nullable<int> areaid
        {
            get { return _areaid; }
            set { this.SetProperty(ref _areaid, value, "areaid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }
        public virtual activity prevactivity
        {
            get { return _prevactivity; }
            set { this.SetProperty(ref _prevactivity, value, "prevactivity"); }
        }
        public virtual area area
        {
            get { return _area; }
            set { this.SetProperty(ref _area, value, "area"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(wiegandbutton other)
        {
            // Compares the byte key only. other must not be null.
            return wiegandid == other.wiegandid;
        }
    
        public Expression<Func<wiegandbutton, bool>> GetKeyComparer()
        {
            // Expression form of the same key test, reading wiegandid from this instance.
            return other => wiegandid == other.wiegandid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
