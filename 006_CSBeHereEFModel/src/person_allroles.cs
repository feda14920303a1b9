/*
 * Entity for one row linking a person to a role. It carries flags for the route the role comes
 * through, the team and person group ids and navigations involved, and four software and door
 * access flags. Setters pass each backing field and the property name to SetProperty. Identity is
 * personid plus roleid only, so KeyEquals and GetKeyComparer ignore the route, the ids and the
 * access flags.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// Every role a person holds (view), and through what: everybody, the person, the team or the class.
    /// </summary>
    public class person_allroles : BaseModel, IKeyEquatable<person_allroles>, IComparableByKey<person_allroles> 
    {
        #region Primitive Properties
    
        private int _personid;
        private int _roleid;
        private bool _everybody;
        /// <summary>
        /// Unlike everybody, the three route flags are nullable, so a row can hold true, false or
        /// no value for each.
        /// </summary>
        private System.Nullable<bool> _personrole;
        private System.Nullable<bool> _teamrole;
        private System.Nullable<bool> _persongrouprole;
        /// <summary>
        /// Both ids are nullable, unlike personid and roleid, so a row may carry neither, one or
        /// both of them.
        /// </summary>
        private System.Nullable<int> _teamid;
        private System.Nullable<int> _persongroupid;
        /// <summary>
        /// The four access flags are plain bools, so every row carries a definite value for each;
        /// they are not part of the key.
        /// </summary>
        private bool _swaccess_desktop;
        private bool _swaccess_mobile;
        private bool _swaccess_www;
        private bool _swdooropening;
        private person _person;
        private role _role;
        private team _team;
        private persongroup _persongroup;
        /// <summary>
        /// personid and roleid together form the key used by KeyEquals and GetKeyComparer.
        /// </summary>
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public bool everybody
        {
            get { return _everybody; }
            set { this.SetProperty(ref _everybody, value, "everybody"); }
        }
        public System.Nullable<bool> personrole
        {
            get { return _personrole; }
            set { this.SetProperty(ref _personrole, value, "personrole"); }
        }
        public System.Nullable<bool> teamrole
        {
            get { return _teamrole; }
            set { this.SetProperty(ref _teamrole, value, "teamrole"); }
        }
        public System.Nullable<bool> persongrouprole
        {
            get { return _persongrouprole; }
            set { this.SetProperty(ref _persongrouprole, value, "persongrouprole"); }
        }
        public System.Nullable<int> teamid
        {
            get { return _teamid; }
            set { this.SetProperty(ref _teamid, value, "teamid"); }
        }
        public System.Nullable<int> persongroupid
        {
            get { return _persongroupid; }
            set { this.SetProperty(ref _persongroupid, value, "persongroupid"); }
        }
        public bool swaccess_desktop
        {
            get { return _swaccess_desktop; }
            set { this.SetProperty(ref _swaccess_desktop, value, "swaccess_desktop"); }
        }
        public bool swaccess_mobile
        {
            get { return _swaccess_mobile; }
            set { this.SetProperty(ref _swaccess_mobile, value, "swaccess_mobile"); }
        }
        public bool swaccess_www
        {
            get { return _swaccess_www; }
            set { this.SetProperty(ref _swaccess_www, value, "swaccess_www"); }
        }
        public bool swdooropening
        {
            get { return _swdooropening; }
            set { this.SetProperty(ref _swdooropening, value, "swdooropening"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual person person
        {
            get { return _person; }
            set { this.SetProperty(ref _person, value, "person"); }
        }
        public virtual role role
        {
            get { return _role; }
            set { this.SetProperty(ref _role, value, "role"); }
        }
        public virtual team team
        {
            get { return _team; }
            set { this.SetProperty(ref _team, value, "team"); }
        }
        public virtual persongroup persongroup
        {
            get { return _persongroup; }
            set { this.SetProperty(ref _persongroup, value, "persongroup"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Compares personid and roleid only. Example: rows (person 4, role 2, through team) and
        /// (person 4, role 2, through everybody) are key-equal even though their route flags
        /// differ. A null other throws.
        /// </summary>
        public bool KeyEquals(person_allroles other)
        {
            return personid == other.personid && roleid == other.roleid;
        }
    
        /// <summary>
        /// Same test as KeyEquals, as an expression; this is captured, so its personid and roleid
        /// are read when the predicate runs, not when it is built.
        /// </summary>
        public Expression<Func<person_allroles, bool>> GetKeyComparer()
        {
            return other => personid == other.personid && roleid == other.roleid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
