/*
 * Holds one row of a time block tied to a vacation. vacationid, personid, persondutyid and
 * activityid are all required ints, holidayid alone is nullable, and datetimefrom and datetimeto
 * bound the block. With no object references or key interfaces, consumers join these ids to
 * entities themselves.
 */
namespace CSBeHereEFModel
{
    using System;
    using Lantavex.Base;
    
    public class computeblockpresence_Result : BaseModel 
    {
        #region Primitive Properties
    
        /// <summary>
        /// Non-nullable, so an unset row reads 0 here rather than null.
        /// </summary>
        private int _vacationid;
        /// <summary>
        /// The only nullable id in the row, so it needs a HasValue check before use.
        /// </summary>
        private System.Nullable<int> _holidayid;
        private int _personid;
        private int _persondutyid;
        private int _activityid;
        /// <summary>
        /// Both bounds are stored exactly as given. This type does not check whether datetimefrom
        /// is earlier than datetimeto.
        /// </summary>
        private System.DateTime _datetimefrom;
        private System.DateTime _datetimeto;
        public int vacationid
        {
            get { return _vacationid; }
            set { this.SetProperty(ref _vacationid, value, "vacationid"); }
        }
        public System.Nullable<int> holidayid
        {
            get { return _holidayid; }
            set { this.SetProperty(ref _holidayid, value, "holidayid"); }
        }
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
        public int activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }
        public System.DateTime datetimefrom
        {
            get { return _datetimefrom; }
            set { this.SetProperty(ref _datetimefrom, value, "datetimefrom"); }
        }
        public System.DateTime datetimeto
        {
            get { return _datetimeto; }
            set { this.SetProperty(ref _datetimeto, value, "datetimeto"); }
        }
    
        #endregion
    }
}
