/*
 * Holds one row of shift bounds for a person and duty: the hours figure, minimum and maximum start
 * and end times, and a standard start time. Everything except the two ids is nullable. There are
 * no keys or references, so rows are tied to entities by personid and persondutyid only.
 */
namespace CSBeHereEFModel
{
    using System;
    using Lantavex.Base;
    
    public class computepersonshifts_Result : BaseModel 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _persondutyid;
        /// <summary>
        /// Nullable decimal. C# lifted arithmetic turns a sum into null when any operand is null,
        /// for example 8.0m + null gives null, so summing hours across rows needs a
        /// GetValueOrDefault or a null filter.
        /// </summary>
        private System.Nullable<decimal> _hours;
        /// <summary>
        /// Each of the four bounds may be null independently. Nothing here checks that the minimum
        /// is at or below the maximum.
        /// </summary>
        private System.Nullable<System.DateTime> _mindatetimefrom;
        private System.Nullable<System.DateTime> _maxdatetimefrom;
        /// <summary>
        /// The only standard time is for the start. There is no standarddatetimeto counterpart.
        /// </summary>
        private System.Nullable<System.DateTime> _standarddatetimefrom;
        private System.Nullable<System.DateTime> _mindatetimeto;
        private System.Nullable<System.DateTime> _maxdatetimeto;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public int persondutyid
        {
            get { return _persondutyid; }
            set { this.SetProperty(ref _persondutyid, value, "persondutyid"); }
        }
        public System.Nullable<decimal> hours
        {
            get { return _hours; }
            set { this.SetProperty(ref _hours, value, "hours"); }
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
        public System.Nullable<System.DateTime> standarddatetimefrom
        {
            get { return _standarddatetimefrom; }
            set { this.SetProperty(ref _standarddatetimefrom, value, "standarddatetimefrom"); }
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
    
        #endregion
    }
}
