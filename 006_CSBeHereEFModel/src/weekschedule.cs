/*
 * The weekschedule entity holds a named week of shifts, an optional category and its free block
 * categories. Each setter reports changes through SetProperty. Its own members only read or adjust
 * the shifts: IsFloating checks each shift's start and end windows, HoursSum adds up their hours,
 * and MakeNotFloating narrows each window to its earliest bound through shift.fromtime and
 * shift.totime. Equality by key compares weekscheduleid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Linq;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A week of shifts. A floating schedule lets a shift start and end within a window.
    /// </summary>
    public class weekschedule : BaseModel, IKeyEquatable<weekschedule>, IComparableByKey<weekschedule> 
    {
        public weekschedule()
        {
            // IsFloating, HoursSum and MakeNotFloating enumerate shifts directly, so a new
            // schedule starts with an empty set instead of null; on no shifts they give false, 0
            // and no change.
            this.shifts = new HashSet<shift>();
            this.freeblockcats = new HashSet<freeblockcat>();
        }
    
        #region Primitive Properties
    
        private int _weekscheduleid;
        private string _name;
        /// <summary>
        /// Nullable, so a schedule may belong to no category.
        /// </summary>
        private System.Nullable<int> _weekschedcatid;
        private weekschedcategory _weekschedcategory;
        private ICollection<shift> _shifts;
        private ICollection<freeblockcat> _freeblockcats;
        public int weekscheduleid
        {
            get { return _weekscheduleid; }
            set { this.SetProperty(ref _weekscheduleid, value, "weekscheduleid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public System.Nullable<int> weekschedcatid
        {
            get { return _weekschedcatid; }
            set { this.SetProperty(ref _weekschedcatid, value, "weekschedcatid"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual weekschedcategory weekschedcategory
        {
            get { return _weekschedcategory; }
            set { this.SetProperty(ref _weekschedcategory, value, "weekschedcategory"); }
        }
        public virtual ICollection<shift> shifts
        {
            get { return _shifts; }
            set { this.SetProperty(ref _shifts, value, "shifts"); }
        }
        public virtual ICollection<freeblockcat> freeblockcats
        {
            get { return _freeblockcats; }
            set { this.SetProperty(ref _freeblockcats, value, "freeblockcats"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(weekschedule other)
        {
            // Only ids are compared, so two unsaved schedules, both still at id 0, count as equal.
            return weekscheduleid == other.weekscheduleid;
        }
    
        public Expression<Func<weekschedule, bool>> GetKeyComparer()
        {
            // The expression captures this schedule's id, so it can be translated into a query and
            // used there, unlike KeyEquals.
            return other => weekscheduleid == other.weekscheduleid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// Some shift may start or end within a window rather than at a fixed time.
        /// </summary>
        public bool IsFloating => shifts.Any(s => s.minfromtime != s.maxfromtime || s.mintotime != s.maxtotime || s.standardfromtime != s.minfromtime);
    
        /// <summary>
        /// The hours of all the schedule's shifts in a week.
        /// </summary>
        public decimal HoursSum => shifts.Sum(s => s.hours);
    
        /// <summary>
        /// Fixes every shift at the earliest start and end of its windows.
        /// </summary>
        public void MakeNotFloating()
        {
            foreach (var s in shifts)
            {
                // A start window of 7:00–8:00 with standard 7:30 becomes 7:00 for all three
                // values. The end window likewise collapses to mintotime. The hours stay as they
                // were.
                s.fromtime = s.minfromtime;
                s.totime = s.mintotime;
            }
        }
    
        #endregion
    }
}
