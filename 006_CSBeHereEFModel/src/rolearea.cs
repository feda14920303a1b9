/*
 * Grants a role access into an area, with an access type and optional week or advanced schedule
 * links, and separately lists master roles in its roles collection. The key is roleid plus areaid,
 * so a role has one access entry per area in key terms, and the access type and schedules are
 * payload. The constructor gives roles an empty HashSet so master roles can be added at once.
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
    /// Access of a role into an area, always or by a schedule; roles are its master roles.
    /// </summary>
    public class rolearea : BaseModel, IKeyEquatable<rolearea>, IComparableByKey<rolearea> 
    {
        public rolearea()
        {
            this.roles = new HashSet<role>();
        }
    
        #region Primitive Properties
    
        private int _roleid;
        private int _areaid;
        private AreaAccessType _accesstype;
        /// <summary>
        /// Both schedule ids are nullable and independent of each other and of accesstype. The
        /// setters accept any combination, so code reading them must check which one is set.
        /// </summary>
        private System.Nullable<int> _weekscheduleid;
        private System.Nullable<int> _advancedscheduleid;
        /// <summary>
        /// Reference date for the advanced schedule, nullable on its own. It is stored on each row,
        /// so two rows using the same advanced schedule can carry different dates.
        /// </summary>
        private System.Nullable<System.DateTime> _advancedschedulerefdate;
        private role _role;
        private area _area;
        private weekschedule _weekschedule;
        private advancedschedule _advancedschedule;
        /// <summary>
        /// Master roles of this entry, separate from role: role is the single role identified by
        /// roleid, while roles is a collection.
        /// </summary>
        private ICollection<role> _roles;
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public int areaid
        {
            get { return _areaid; }
            set { this.SetProperty(ref _areaid, value, "areaid"); }
        }
        public AreaAccessType accesstype
        {
            get { return _accesstype; }
            set { this.SetProperty(ref _accesstype, value, "accesstype"); }
        }
        public System.Nullable<int> weekscheduleid
        {
            get { return _weekscheduleid; }
            set { this.SetProperty(ref _weekscheduleid, value, "weekscheduleid"); }
        }
        public System.Nullable<int> advancedscheduleid
        {
            get { return _advancedscheduleid; }
            set { this.SetProperty(ref _advancedscheduleid, value, "advancedscheduleid"); }
        }
        public System.Nullable<System.DateTime> advancedschedulerefdate
        {
            get { return _advancedschedulerefdate; }
            set { this.SetProperty(ref _advancedschedulerefdate, value, "advancedschedulerefdate"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual role role
        {
            get { return _role; }
            set { this.SetProperty(ref _role, value, "role"); }
        }
        public virtual area area
        {
            get { return _area; }
            set { this.SetProperty(ref _area, value, "area"); }
        }
        public virtual weekschedule weekschedule
        {
            get { return _weekschedule; }
            set { this.SetProperty(ref _weekschedule, value, "weekschedule"); }
        }
        public virtual advancedschedule advancedschedule
        {
            get { return _advancedschedule; }
            set { this.SetProperty(ref _advancedschedule, value, "advancedschedule"); }
        }
        public virtual ICollection<role> roles
        {
            get { return _roles; }
            set { this.SetProperty(ref _roles, value, "roles"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Matches the role and area ids only, so (3, 10) with one access type and (3, 10) with
        /// another are key-equal. A null other throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(rolearea other)
        {
            return roleid == other.roleid && areaid == other.areaid;
        }
    
        public Expression<Func<rolearea, bool>> GetKeyComparer()
        {
            return other => roleid == other.roleid && areaid == other.areaid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
