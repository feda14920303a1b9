/*
 * Holds one row of shift bounds per weekscheduleid: minimum and maximum start and end times plus
 * hours. These are the same bound fields as computepersonshifts_Result, but keyed by week schedule
 * instead of person and duty, and without standarddatetimefrom.
 */
namespace CSBeHereEFModel
{
    using System;
    using Lantavex.Base;
    
    public class computeshiftinstances_Result : BaseModel 
    {
        #region Primitive Properties
    
        /// <summary>
        /// The only required field, and the sole link from a row back to its week schedule.
        /// </summary>
        private int _weekscheduleid;
        /// <summary>
        /// The bounds are independently nullable and are not ordered or validated here.
        /// </summary>
        private System.Nullable<System.DateTime> _mindatetimefrom;
        private System.Nullable<System.DateTime> _maxdatetimefrom;
        private System.Nullable<System.DateTime> _mindatetimeto;
        private System.Nullable<System.DateTime> _maxdatetimeto;
        /// <summary>
        /// A nullable decimal, so totals across rows go null when any row's value is null unless it
        /// is defaulted first.
        /// </summary>
        private System.Nullable<decimal> _hours;
        public int weekscheduleid
        {
            get { return _weekscheduleid; }
            set { this.SetProperty(ref _weekscheduleid, value, "weekscheduleid"); }
        }
        public System.Nullable<System.DateTime> mindatetimefrom
        {
            get { return _mindatetimefrom; }
            set { this.SetProperty(ref _mindatetimefrom, value, "mindatetimefrom"); }
        }
        public System.Nullable<System.DateTime> maxdatetimefrom
        {
            get { return _maxdatetimefrom; }
            set { this.SetProperty(ref _maxdatetimefrom, value, "maxdatetimefrom"); }
        }
        public System.Nullable<System.DateTime> mindatetimeto
        {
            get { return _mindatetimeto; }
            set { this.SetProperty(ref _mindatetimeto, value, "mindatetimeto"); }
        }
        public System.Nullable<System.DateTime> maxdatetimeto
        {
            get { return _maxdatetimeto; }
            set { this.SetProperty(ref _maxdatetimeto, value, "maxdatetimeto"); }
        }
        public System.Nullable<decimal> hours
        {
            get { return _hours; }
            set { this.SetProperty(ref _hours, value, "hours"); }
        }
    
        #endregion
    }
}
