/*
 * A scheduler job with an id and a display name, compared by id alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A job of the scheduler, as the scheduler's job key names it.
    /// </summary>
    public class scheduledjob : BaseModel, IKeyEquatable<scheduledjob>, IComparableByKey<scheduledjob> 
    {
        #region Primitive Properties
    
        private int _scheduledjobid;
        /// <summary>
        /// Not part of the key, so two jobs with the same name and different ids are different
        /// keys.
        /// </summary>
        private string _friendlyname;
        public int scheduledjobid
        {
            get { return _scheduledjobid; }
            set { this.SetProperty(ref _scheduledjobid, value, "scheduledjobid"); }
        }
        public string friendlyname
        {
            get { return _friendlyname; }
            set { this.SetProperty(ref _friendlyname, value, "friendlyname"); }
        }
    
        #endregion
        #region Navigation Properties
    
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only scheduledjobid; a null other throws.
        /// </summary>
        public bool KeyEquals(scheduledjob other)
        {
            return scheduledjobid == other.scheduledjobid;
        }
    
        /// <summary>
        /// The expression form of KeyEquals, which reads this instance's id when it is evaluated.
        /// </summary>
        public Expression<Func<scheduledjob, bool>> GetKeyComparer()
        {
            return other => scheduledjobid == other.scheduledjobid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
