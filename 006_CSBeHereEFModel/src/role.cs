/*
 * Describes a role: its name, holder flag, access-control level, and software and terminal
 * permissions, plus navigation collections to everything the role is tied to. The constructor
 * fills every collection with an empty HashSet, so a new role can be added to at once, while a
 * role filled through the setters has whatever collections were assigned. Identity is roleid
 * alone, so name and flags are payload and two roles with the same name but different ids are
 * distinct. All writes pass through the base class's SetProperty with the property's name.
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
    /// A role: who holds it (persons, teams, classes or everybody) and what it gives. accesscontroltype
    /// chooses whether doors open by areas (Level2) or by devices (Level3).
    /// </summary>
    public class role : BaseModel, IKeyEquatable<role>, IComparableByKey<role> 
    {
        /// <summary>
        /// Creates empty sets for all thirteen collections so code can call Add without a null
        /// check, and leaves the single rolenoarea link null. The HashSets judge duplicates by the
        /// element types' Equals and GetHashCode, not by KeyEquals, so key-equal but distinct
        /// instances can both be added.
        /// </summary>
        public role()
        {
            this.persons = new HashSet<person>();
            this.teams = new HashSet<team>();
            this.persongroups = new HashSet<persongroup>();
            this.activities = new HashSet<activity>();
            this.rolecontrollers = new HashSet<rolecontroller>();
            this.rolemoduleaccesses = new HashSet<rolemoduleaccess>();
            this.roleareas = new HashSet<rolearea>();
            this.roleareas1 = new HashSet<rolearea>();
            this.roledevices = new HashSet<roledevice>();
            this.roleterminalbuttons = new HashSet<roleterminalbutton>();
            this.roleroles = new HashSet<rolerole>();
            this.person_allroles = new HashSet<person_allroles>();
            this.role_keepvacationintervals = new HashSet<role_keepvacationintervals>();
        }
    
        #region Primitive Properties
    
        private int _roleid;
        private string _name;
        /// <summary>
        /// This flag and the persons, teams and persongroups collections are set independently, and
        /// nothing here clears one when the other changes.
        /// </summary>
        private bool _everybody;
        private AccessControlLevel _accesscontroltype;
        /// <summary>
        /// The three swaccess flags are independent booleans, one per client kind, and any
        /// combination is accepted, including all false.
        /// </summary>
        private bool _swaccess_desktop;
        private bool _swaccess_mobile;
        private bool _swaccess_www;
        private bool _swdooropening;
        private bool _caneditownpresence;
        private bool _terminaladministration;
        private bool _nfctagmanagement;
        /// <summary>
        /// This is a one-to-one link: rolenoarea is keyed by roleid alone, so a role has at most
        /// one in key terms. It stays null until assigned.
        /// </summary>
        private rolenoarea _rolenoarea;
        private ICollection<person> _persons;
        private ICollection<team> _teams;
        private ICollection<persongroup> _persongroups;
        private ICollection<activity> _activities;
        private ICollection<rolecontroller> _rolecontrollers;
        private ICollection<rolemoduleaccess> _rolemoduleaccesses;
        /// <summary>
        /// There are two collections of the same type. rolearea links to role both through
        /// roleid/role and through its own roles collection, so keep these two collections apart
        /// when editing.
        /// </summary>
        private ICollection<rolearea> _roleareas;
        private ICollection<rolearea> _roleareas1;
        private ICollection<roledevice> _roledevices;
        private ICollection<roleterminalbutton> _roleterminalbuttons;
        private ICollection<rolerole> _roleroles;
        private ICollection<person_allroles> _person_allroles;
        /// <summary>
        /// Vacation-keeping date ranges for this role. Each range carries roleid and is keyed by
        /// its own id, so one role may have several, even overlapping ones.
        /// </summary>
        private ICollection<role_keepvacationintervals> _role_keepvacationintervals;
        public int roleid
        {
            get { return _roleid; }
            set { this.SetProperty(ref _roleid, value, "roleid"); }
        }
        public string name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value, "name"); }
        }
        public bool everybody
        {
            get { return _everybody; }
            set { this.SetProperty(ref _everybody, value, "everybody"); }
        }
        public AccessControlLevel accesscontroltype
        {
            get { return _accesscontroltype; }
            set { this.SetProperty(ref _accesscontroltype, value, "accesscontroltype"); }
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
        public bool caneditownpresence
        {
            get { return _caneditownpresence; }
            set { this.SetProperty(ref _caneditownpresence, value, "caneditownpresence"); }
        }
        public bool terminaladministration
        {
            get { return _terminaladministration; }
            set { this.SetProperty(ref _terminaladministration, value, "terminaladministration"); }
        }
        public bool nfctagmanagement
        {
            get { return _nfctagmanagement; }
            set { this.SetProperty(ref _nfctagmanagement, value, "nfctagmanagement"); }
        }
    
        #endregion
        #region Navigation Properties
    
        public virtual rolenoarea rolenoarea
        {
            get { return _rolenoarea; }
            set { this.SetProperty(ref _rolenoarea, value, "rolenoarea"); }
        }
        /// <summary>
        /// This setter, like every collection setter below, accepts any collection, including null,
        /// and replaces the set created in the constructor. Code reading the property after such an
        /// assignment must allow for null.
        /// </summary>
        public virtual ICollection<person> persons
        {
            get { return _persons; }
            set { this.SetProperty(ref _persons, value, "persons"); }
        }
        public virtual ICollection<team> teams
        {
            get { return _teams; }
            set { this.SetProperty(ref _teams, value, "teams"); }
        }
        public virtual ICollection<persongroup> persongroups
        {
            get { return _persongroups; }
            set { this.SetProperty(ref _persongroups, value, "persongroups"); }
        }
        public virtual ICollection<activity> activities
        {
            get { return _activities; }
            set { this.SetProperty(ref _activities, value, "activities"); }
        }
        public virtual ICollection<rolecontroller> rolecontrollers
        {
            get { return _rolecontrollers; }
            set { this.SetProperty(ref _rolecontrollers, value, "rolecontrollers"); }
        }
        public virtual ICollection<rolemoduleaccess> rolemoduleaccesses
        {
            get { return _rolemoduleaccesses; }
            set { this.SetProperty(ref _rolemoduleaccesses, value, "rolemoduleaccesses"); }
        }
        public virtual ICollection<rolearea> roleareas
        {
            get { return _roleareas; }
            set { this.SetProperty(ref _roleareas, value, "roleareas"); }
        }
        public virtual ICollection<rolearea> roleareas1
        {
            get { return _roleareas1; }
            set { this.SetProperty(ref _roleareas1, value, "roleareas1"); }
        }
        public virtual ICollection<roledevice> roledevices
        {
            get { return _roledevices; }
            set { this.SetProperty(ref _roledevices, value, "roledevices"); }
        }
        public virtual ICollection<roleterminalbutton> roleterminalbuttons
        {
            get { return _roleterminalbuttons; }
            set { this.SetProperty(ref _roleterminalbuttons, value, "roleterminalbuttons"); }
        }
        public virtual ICollection<rolerole> roleroles
        {
            get { return _roleroles; }
            set { this.SetProperty(ref _roleroles, value, "roleroles"); }
        }
        public virtual ICollection<person_allroles> person_allroles
        {
            get { return _person_allroles; }
            set { this.SetProperty(ref _person_allroles, value, "person_allroles"); }
        }
        public virtual ICollection<role_keepvacationintervals> role_keepvacationintervals
        {
            get { return _role_keepvacationintervals; }
            set { this.SetProperty(ref _role_keepvacationintervals, value, "role_keepvacationintervals"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        /// <summary>
        /// Only roleid counts, so a renamed role stays key-equal to its earlier copy. A null other
        /// throws NullReferenceException.
        /// </summary>
        public bool KeyEquals(role other)
        {
            return roleid == other.roleid;
        }
    
        /// <summary>
        /// Returns an expression tree for IQueryable.Where that reads this role's roleid at
        /// evaluation time. For roleid 4 it matches only items whose roleid is 4.
        /// </summary>
        public Expression<Func<role, bool>> GetKeyComparer()
        {
            return other => roleid == other.roleid;
        }
    
        #endregion
        #region Custom code
    
        #endregion
    }
}
