/*
 * A team with flags, a shift model, optional schedule and rounding links, and collections of
 * persons, roles and activities. The constructor puts empty HashSets in the three collections so
 * items can be added to a new team at once. The setters can still replace a collection, and
 * nothing stops them from setting null. Each optional link is a nullable id plus a navigation
 * property, both set through SetProperty on their own. Key equality uses teamid alone.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class team : BaseModel, IKeyEquatable<team>, IComparableByKey<team> 
    {
        /// <summary>
        /// HashSet drops an item that is already present, judged by the element type's Equals and
        /// GetHashCode, so adding the same person instance twice keeps one entry.
        /// </summary>
        public team()
        {
            this.persons = new HashSet<person>();
            this.roles = new HashSet<role>();
            this.activities = new HashSet<activity>();
        }
    
        #region Primitive Properties
    
        private int _teamid;
        private string _name;
        private bool _requiresgroup;
        private bool _dontupdatepersongrouponimport;
        private bool _showindashboard;
        /// <summary>
        /// Holds a TeamShiftModel enum value; this class has no navigation property for it.
        /// </summary>
        private TeamShiftModel _teamshiftmodelid;
        /// <summary>
        /// Each of the three nullable ids stands beside the navigation property with the same name
        /// stem. Setting an id does not load or change that property, and setting the property does
        /// not change the id. The class lets both schedule ids be set, or neither.
        /// </summary>
        private System.Nullable<int> _weekscheduleid;
        private System.Nullable<int> _advancedscheduleid;
        private System.Nullable<int> _worktimeroundingid;
        private weekschedule _weekschedule;
        private advancedschedule _advancedschedule;
        private worktimerounding _worktimerounding;
        private ICollection<person> _persons;
        private ICollection<role> _roles;
        private ICollection<activity> _activities;
        public int teamid
        {
            get { return _teamid; }
            set { this.SetProperty(ref _teamid, value, "teamid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public bool requiresgroup
        {
            get { return _requiresgroup; }
            set { this.SetProperty(ref _requiresgroup, value, "requiresgroup"); }
        }
        public bool dontupdatepersongrouponimport
        {
            get { return _dontupdatepersongrouponimport; }
            set { this.SetProperty(ref _dontupdatepersongrouponimport, value, "dontupdatepersongrouponimport"); }
        }
        public bool showindashboard
        {
            get { return _showindashboard; }
            set { this.SetProperty(ref _showindashboard, value, "showindashboard"); }
        }
        public TeamShiftModel teamshiftmodelid
        {
            get { return _teamshiftmodelid; }
            set { this.SetProperty(ref _teamshiftmodelid, value, "teamshiftmodelid"); }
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
        public System.Nullable<int> worktimeroundingid
        {
            get { return _worktimeroundingid; }
            set { this.SetProperty(ref _worktimeroundingid, value, "worktimeroundingid"); }
        }
    
        #endregion
        #region Navigation Properties
    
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
        public virtual worktimerounding worktimerounding
        {
            get { return _worktimerounding; }
            set { this.SetProperty(ref _worktimerounding, value, "worktimerounding"); }
        }
        /// <summary>
        /// Setting the property swaps the whole collection through SetProperty. Adding to or
        /// removing from the set afterwards does not call the setter.
        /// </summary>
        public virtual ICollection<person> persons
        {
            get { return _persons; }
            set { this.SetProperty(ref _persons, value, "persons"); }
        }
        public virtual ICollection<role> roles
        {
            get { return _roles; }
            set { this.SetProperty(ref _roles, value, "roles"); }
        }
        public virtual ICollection<activity> activities
        {
            get { return _activities; }
            set { this.SetProperty(ref _activities, value, "activities"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares only teamid, so the name and settings take no part; a null other throws.
        /// </summary>
        public bool KeyEquals(team other)
        {
            return teamid == other.teamid;
        }
    
        /// <summary>
        /// The expression form of KeyEquals, which reads this instance's teamid when it is
        /// evaluated.
        /// </summary>
        public Expression<Func<team, bool>> GetKeyComparer()
        {
            return other => teamid == other.teamid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
