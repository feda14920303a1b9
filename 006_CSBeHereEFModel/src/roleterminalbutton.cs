/*
 * Ties a role to one terminal button, with an access type and optional schedule data. The key is
 * the role id plus the terminal button id, so access type and schedule values take no part in key
 * equality. Each id property stands beside a navigation property, and both go through SetProperty
 * on their own, so neither updates the other.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    public class roleterminalbutton : BaseModel, IKeyEquatable<roleterminalbutton>, IComparableByKey<roleterminalbutton> 
    {
        #region Primitive Properties
    
        private int _roleid;
        private int _terminalbuttonid;
        private TerminalButtonAccessType _accesstype;
        /// <summary>
        /// Null means no week schedule id is set. The class does not stop this and
        /// advancedscheduleid from both being set, or from both being null.
        /// </summary>
        private System.Nullable<int> _weekscheduleid;
        private System.Nullable<int> _advancedscheduleid;
        /// <summary>
        /// Nullable and independent of advancedscheduleid; no check here ties the two together.
        /// </summary>
        private System.Nullable<System.DateTime> _advancedschedulerefdate;
        private role _role;
        private terminal_buttons _terminal_buttons;
        private weekschedule _weekschedule;
        private advancedschedule _advancedschedule;
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public int terminalbuttonid
        {
            get { return _terminalbuttonid; }
            set { this.SetProperty(ref _terminalbuttonid, value, "terminalbuttonid"); }
        }
        public TerminalButtonAccessType accesstype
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
        public virtual terminal_buttons terminal_buttons
        {
            get { return _terminal_buttons; }
            set { this.SetProperty(ref _terminal_buttons, value, "terminal_buttons"); }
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
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Entries with the same role and button compare equal even when their access type or
        /// schedules differ. A null other throws, because it is read without a check.
        /// </summary>
        public bool KeyEquals(roleterminalbutton other)
        {
            return roleid == other.roleid && terminalbuttonid == other.terminalbuttonid;
        }
    
        /// <summary>
        /// Applies the same rule as KeyEquals, as an expression; it reads this instance's ids when
        /// it is evaluated.
        /// </summary>
        public Expression<Func<roleterminalbutton, bool>> GetKeyComparer()
        {
            return other => roleid == other.roleid && terminalbuttonid == other.terminalbuttonid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
