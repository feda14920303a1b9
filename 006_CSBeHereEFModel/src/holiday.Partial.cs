/*
 * Models a holiday on date dt that covers the part of the day from timefrom to timeto, tied to an
 * activity and carrying an externalid string. The constructor defaults the span to the whole day,
 * 0 to 1. datetimefrom and datetimeto turn these day fractions into points in time. Identity is
 * holidayid alone.
 */
using Lantavex.Base;
using Lantavex.Entity;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace CSBeHereEFModel
{
    [MetadataType(typeof(holidayMetadata))]
    public class holiday : BaseModel, IKeyEquatable<holiday>, IComparableByKey<holiday>
    {
        private int _holidayid;
        private DateTime _dt;
        private string _name;
        private decimal _timefrom;
        private decimal _timeto;
        private int _activityid;
        private string _externalid;
        private activity _activity;

        public holiday()
        {
            // Set through the properties, so SetProperty runs. With these defaults datetimefrom
            // equals dt and datetimeto is dt plus one day.
            timefrom = 0;
            timeto = 1;
        }

        /// <summary>
        /// dt + timefrom
        /// </summary>
        public DateTime datetimefrom => dt.AddDays((double)timefrom);

        /// <summary>
        /// dt + timeto
        /// </summary>
        public DateTime datetimeto => dt.AddDays((double)timeto);

        public int holidayid
        {
            get { return _holidayid; }
            set { this.SetProperty(ref _holidayid, value, "holidayid"); }
        }

        public DateTime dt
        {
            get { return _dt; }
            set { this.SetProperty(ref _dt, value, "dt"); }
        }

        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }

        /// <summary>
        /// A fraction of a day added to dt, converted to double before AddDays. For dt at midnight,
        /// 0.5 gives noon and 1 gives the next midnight.
        /// </summary>
        public decimal timefrom
        {
            get { return _timefrom; }
            set { this.SetProperty(ref _timefrom, value, "timefrom"); }
        }

        public decimal timeto
        {
            get { return _timeto; }
            set { this.SetProperty(ref _timeto, value, "timeto"); }
        }

        public int activityid
        {
            get { return _activityid; }
            set { this.SetProperty(ref _activityid, value, "activityid"); }
        }

        public string externalid
        {
            get { return _externalid; }
            set { this.SetProperty(ref _externalid, value, "externalid"); }
        }

        public virtual activity activity
        {
            get { return _activity; }
            set { this.SetProperty(ref _activity, value, "activity"); }
        }

        public bool KeyEquals(holiday other) => holidayid == other.holidayid;
        public Expression<Func<holiday, bool>> GetKeyComparer() => other => holidayid == other.holidayid;

        /// <summary>
        /// Matched by name to the entity's properties, so activity becomes required and labelled
        /// Aktivita. name takes its required rule and label from namedMetadataBase.
        /// </summary>
        internal class holidayMetadata : namedMetadataBase
        {
            [Required, Display(Name = "Aktivita")]
            public activity activity;
        }
    }
}
