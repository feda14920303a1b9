namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A shift on one day of a week schedule: it starts between minfromtime and maxfromtime (standardly at
    /// standardfromtime), ends between mintotime and maxtotime and counts hours.
    /// </summary>
    public class shift : BaseModel, IKeyEquatable<shift>, IComparableByKey<shift> 
    {
        #region Primitive Properties
    
        private int _shiftid;
        private int _weekscheduleid;
        private EnumDay _weekday;
        private System.TimeSpan _minfromtime;
        private System.TimeSpan _maxfromtime;
        private System.TimeSpan _standardfromtime;
        private System.TimeSpan _mintotime;
        private System.TimeSpan _maxtotime;
        private decimal _hours;
        private weekschedule _weekschedule;
        public int shiftid
        {
            get { return _shiftid; }
            set { this.SetProperty(ref _shiftid, value, "shiftid"); }
        }
        public int weekscheduleid
        {
            get { return _weekscheduleid; }
            set { this.SetProperty(ref _weekscheduleid, value, "weekscheduleid"); }
        }
        public EnumDay weekday
        {
            get { return _weekday; }
            set { this.SetProperty(ref _weekday, value, "weekday"); }
        }
        public System.TimeSpan minfromtime
        {
            get { return _minfromtime; }
            set { this.SetProperty(ref _minfromtime, value, "minfromtime"); }
        }
        public System.TimeSpan maxfromtime
        {
            get { return _maxfromtime; }
            set { this.SetProperty(ref _maxfromtime, value, "maxfromtime"); }
        }
        public System.TimeSpan standardfromtime
        {
            get { return _standardfromtime; }
            set { this.SetProperty(ref _standardfromtime, value, "standardfromtime"); }
        }
        public System.TimeSpan mintotime
        {
            get { return _mintotime; }
            set { this.SetProperty(ref _mintotime, value, "mintotime"); }
        }
        public System.TimeSpan maxtotime
        {
            get { return _maxtotime; }
            set { this.SetProperty(ref _maxtotime, value, "maxtotime"); }
        }
        public decimal hours
        {
            get { return _hours; }
            set { this.SetProperty(ref _hours, value, "hours"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual weekschedule weekschedule
        {
            get { return _weekschedule; }
            set { this.SetProperty(ref _weekschedule, value, "weekschedule"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(shift other)
        {
            return shiftid == other.shiftid;
        }
    
        public Expression<Func<shift, bool>> GetKeyComparer()
        {
            return other => shiftid == other.shiftid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// A fixed start: sets the whole start window and the standard start.
        /// </summary>
        public TimeSpan fromtime
        {
            get { return minfromtime; }
            set
            {
                minfromtime = value;
                maxfromtime = value;
                standardfromtime = value;
            }
        }
    
        /// <summary>
        /// A fixed end: sets the whole end window.
        /// </summary>
        public TimeSpan totime
        {
            get { return mintotime; }
            set
            {
                mintotime = value;
                maxtotime = value;
            }
        }
    
        /// <summary>
        /// The longest the shift can last, from the earliest start to the latest end; an end not after
        /// the start is on the next day.
        /// </summary>
        public TimeSpan maxtime => maxtotime > minfromtime ? maxtotime - minfromtime : maxtotime - minfromtime + TimeSpan.FromDays(1);
    
        #endregion
    }
}
