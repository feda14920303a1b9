/*
 * Models a person as an Entity Framework entity: scalar columns, references to team, group,
 * rounding and state, and fifteen child collections that the constructor starts empty. On top of
 * these it builds display names, the effective work time rounding and role rights. It salts and
 * hashes passwords and issues login tokens with a cryptographic random generator. It also runs
 * context-based checks for vacation overlap and vacation rights. Three small indexer classes wrap
 * personbits, personints and personstdactivities, so callers read and write values by key; each
 * access reads the live collection.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq.Expressions;
    using System.Data.Entity;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using Lantavex.Base;
    using Lantavex.Entity;
    
    /// <summary>
    /// A person: login, names, team and class, with keys, external ids and duties.
    /// </summary>
    public class person : BaseModel, IKeyEquatable<person>, IComparableByKey<person> 
    {
        /// <summary>
        /// All fifteen collections start as empty HashSets, so a new person can take children
        /// before any loading. This also means the indexers and caneditownpresence don't meet a
        /// null collection on a fresh instance.
        /// </summary>
        public person()
        {
            this.persids = new HashSet<persid>();
            this.personkeys = new HashSet<personkey>();
            this.personduties = new HashSet<personduty>();
            this.personmails = new HashSet<personmail>();
            this.person_allroles = new HashSet<person_allroles>();
            this.roles = new HashSet<role>();
            this.personmodulefavourites = new HashSet<personmodulefavourite>();
            this.personcontrollerfavourites = new HashSet<personcontrollerfavourite>();
            this.personauthdevfavourites = new HashSet<personauthdevfavourite>();
            this.effauthentications = new HashSet<effauthentication>();
            this.signals = new HashSet<signal>();
            this.personints = new HashSet<personint>();
            this.personbits = new HashSet<personbit>();
            this.personstdactivities = new HashSet<personstdactivity>();
            this.visiblepersons1 = new HashSet<visibleperson>();
        }
    
        #region Primitive Properties
    
        private int _personid;
        private string _firstname;
        private string _lastname;
        private string _nick;
        private string _personalnr;
        /// <summary>
        /// SetPassword fills this with the 32-byte SHA-256 digest. A null or empty value means no
        /// password, which IsPasswordValid treats as never matching.
        /// </summary>
        private byte[] _passwordhash;
        /// <summary>
        /// Holds the Base64 text of 16 random bytes, which is 24 characters. The characters of this
        /// text, not the raw bytes, go into the hash.
        /// </summary>
        private string _passwordsalt;
        /// <summary>
        /// Holds the Base64 text of 32 random bytes from GenerateLoginToken, which is 44 characters
        /// ending in one '='.
        /// </summary>
        private string _logintoken;
        private int _teamid;
        private System.Nullable<int> _persongroupid;
        /// <summary>
        /// A null value makes effworktimerounding fall back to the team's rounding.
        /// </summary>
        private System.Nullable<int> _worktimeroundingid;
        private bool _ignoreteamroles;
        private AppDoorOpenMode _appdooropenmode;
        private AppAuthDevListMode _appauthdevlistmode;
        private short _mobileappdooropentime;
        private string _selectedlanguage;
        private System.Nullable<int> _defaultareaid;
        private bool _notifications_fromunknown;
        private team _team;
        private persongroup _persongroup;
        private worktimerounding _worktimerounding;
        private personstate _personstate;
        private ICollection<persid> _persids;
        private ICollection<personkey> _personkeys;
        private ICollection<personduty> _personduties;
        private ICollection<personmail> _personmails;
        private ICollection<person_allroles> _person_allroles;
        private ICollection<role> _roles;
        private ICollection<personmodulefavourite> _personmodulefavourites;
        private ICollection<personcontrollerfavourite> _personcontrollerfavourites;
        private ICollection<personauthdevfavourite> _personauthdevfavourites;
        private ICollection<effauthentication> _effauthentications;
        private ICollection<signal> _signals;
        private ICollection<personint> _personints;
        private ICollection<personbit> _personbits;
        private ICollection<personstdactivity> _personstdactivities;
        private ICollection<visibleperson> _visiblepersons1;
        public int personid
        {
            get { return _personid; }
            set { this.SetProperty(ref _personid, value, "personid"); }
        }
        public string firstname
        {
            get { return _firstname; }
            set { this.SetProperty(ref _firstname, value, "firstname"); }
        }
        public string lastname
        {
            get { return _lastname; }
            set { this.SetProperty(ref _lastname, value, "lastname"); }
        }
        public string nick
        {
            get { return _nick; }
            set { this.SetProperty(ref _nick, value, "nick"); }
        }
        public string personalnr
        {
            get { return _personalnr; }
            set { this.SetProperty(ref _personalnr, value, "personalnr"); }
        }
        public byte[] passwordhash
        {
            get { return _passwordhash; }
            set { this.SetProperty(ref _passwordhash, value, "passwordhash"); }
        }
        public string passwordsalt
        {
            get { return _passwordsalt; }
            set { this.SetProperty(ref _passwordsalt, value, "passwordsalt"); }
        }
        public string logintoken
        {
            get { return _logintoken; }
            set { this.SetProperty(ref _logintoken, value, "logintoken"); }
        }
        public int teamid
        {
            get { return _teamid; }
            set { this.SetProperty(ref _teamid, value, "teamid"); }
        }
        public System.Nullable<int> persongroupid
        {
            get { return _persongroupid; }
            set { this.SetProperty(ref _persongroupid, value, "persongroupid"); }
        }
        public System.Nullable<int> worktimeroundingid
        {
            get { return _worktimeroundingid; }
            set { this.SetProperty(ref _worktimeroundingid, value, "worktimeroundingid"); }
        }
        public bool ignoreteamroles
        {
            get { return _ignoreteamroles; }
            set { this.SetProperty(ref _ignoreteamroles, value, "ignoreteamroles"); }
        }
        public AppDoorOpenMode appdooropenmode
        {
            get { return _appdooropenmode; }
            set { this.SetProperty(ref _appdooropenmode, value, "appdooropenmode"); }
        }
        public AppAuthDevListMode appauthdevlistmode
        {
            get { return _appauthdevlistmode; }
            set { this.SetProperty(ref _appauthdevlistmode, value, "appauthdevlistmode"); }
        }
        public short mobileappdooropentime
        {
            get { return _mobileappdooropentime; }
            set { this.SetProperty(ref _mobileappdooropentime, value, "mobileappdooropentime"); }
        }
        public string selectedlanguage
        {
            get { return _selectedlanguage; }
            set { this.SetProperty(ref _selectedlanguage, value, "selectedlanguage"); }
        }
        public System.Nullable<int> defaultareaid
        {
            get { return _defaultareaid; }
            set { this.SetProperty(ref _defaultareaid, value, "defaultareaid"); }
        }
        public bool notifications_fromunknown
        {
            get { return _notifications_fromunknown; }
            set { this.SetProperty(ref _notifications_fromunknown, value, "notifications_fromunknown"); }
        }
    
        #endregion
        #region Navigation Properties
    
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
        public virtual worktimerounding worktimerounding
        {
            get { return _worktimerounding; }
            set { this.SetProperty(ref _worktimerounding, value, "worktimerounding"); }
        }
        public virtual personstate personstate
        {
            get { return _personstate; }
            set { this.SetProperty(ref _personstate, value, "personstate"); }
        }
        public virtual ICollection<persid> persids
        {
            get { return _persids; }
            set { this.SetProperty(ref _persids, value, "persids"); }
        }
        public virtual ICollection<personkey> personkeys
        {
            get { return _personkeys; }
            set { this.SetProperty(ref _personkeys, value, "personkeys"); }
        }
        public virtual ICollection<personduty> personduties
        {
            get { return _personduties; }
            set { this.SetProperty(ref _personduties, value, "personduties"); }
        }
        public virtual ICollection<personmail> personmails
        {
            get { return _personmails; }
            set { this.SetProperty(ref _personmails, value, "personmails"); }
        }
        public virtual ICollection<person_allroles> person_allroles
        {
            get { return _person_allroles; }
            set { this.SetProperty(ref _person_allroles, value, "person_allroles"); }
        }
        public virtual ICollection<role> roles
        {
            get { return _roles; }
            set { this.SetProperty(ref _roles, value, "roles"); }
        }
        public virtual ICollection<personmodulefavourite> personmodulefavourites
        {
            get { return _personmodulefavourites; }
            set { this.SetProperty(ref _personmodulefavourites, value, "personmodulefavourites"); }
        }
        public virtual ICollection<personcontrollerfavourite> personcontrollerfavourites
        {
            get { return _personcontrollerfavourites; }
            set { this.SetProperty(ref _personcontrollerfavourites, value, "personcontrollerfavourites"); }
        }
        public virtual ICollection<personauthdevfavourite> personauthdevfavourites
        {
            get { return _personauthdevfavourites; }
            set { this.SetProperty(ref _personauthdevfavourites, value, "personauthdevfavourites"); }
        }
        public virtual ICollection<effauthentication> effauthentications
        {
            get { return _effauthentications; }
            set { this.SetProperty(ref _effauthentications, value, "effauthentications"); }
        }
        public virtual ICollection<signal> signals
        {
            get { return _signals; }
            set { this.SetProperty(ref _signals, value, "signals"); }
        }
        public virtual ICollection<personint> personints
        {
            get { return _personints; }
            set { this.SetProperty(ref _personints, value, "personints"); }
        }
        public virtual ICollection<personbit> personbits
        {
            get { return _personbits; }
            set { this.SetProperty(ref _personbits, value, "personbits"); }
        }
        public virtual ICollection<personstdactivity> personstdactivities
        {
            get { return _personstdactivities; }
            set { this.SetProperty(ref _personstdactivities, value, "personstdactivities"); }
        }
        public virtual ICollection<visibleperson> visiblepersons1
        {
            get { return _visiblepersons1; }
            set { this.SetProperty(ref _visiblepersons1, value, "visiblepersons1"); }
        }
    
        #endregion
        #region IKeyEquatable implementation
    
        public bool KeyEquals(person other)
        {
            return personid == other.personid;
        }
    
        public Expression<Func<person, bool>> GetKeyComparer()
        {
            return other => personid == other.personid;
        }
    
        #endregion
        #region Custom code
    
        /// <summary>
        /// First name and last name; an empty part is left out.
        /// </summary>
        public string firstnamelastname => string.Join(" ", new[] { firstname, lastname }.Where(s => !string.IsNullOrEmpty(s)));
    
        /// <summary>
        /// Filters like firstnamelastname but in reverse order. Lastname "Lee" and firstname "Ann"
        /// give "Lee Ann", firstname alone gives "Ann", and both null or empty give an empty
        /// string; whitespace-only parts are kept.
        /// </summary>
        public string lastnamefirstname => string.Join(" ", new[] { lastname, firstname }.Where(s => !string.IsNullOrEmpty(s)));
    
        /// <summary>
        /// Some role the person holds lets him edit his own presences.
        /// </summary>
        public bool caneditownpresence => person_allroles.Any(par => par.role.caneditownpresence);
    
        /// <summary>
        /// The person's own work time rounding, else his team's.
        /// </summary>
        public worktimerounding effworktimerounding => worktimerounding ?? team?.worktimerounding;
    
        /// <summary>
        /// Stores a new random salt and the SHA-256 hash of the UTF-8 bytes of salt + password.
        /// </summary>
        public void SetPassword(string password)
        {
            // The salt must be stored first, because the next line hashes with passwordsalt. Since
            // each call draws a new salt, setting the same password again almost surely stores a
            // different hash.
            passwordsalt = RandomText(16);
            passwordhash = HashPassword(passwordsalt, password);
        }
    
        /// <summary>
        /// The password is the one set; a person with no password set has none valid.
        /// </summary>
        public bool IsPasswordValid(string password)
        {
            // The checks short-circuit: a null or empty hash, or a null salt, returns false
            // without hashing. A null password concatenates like an empty one, so it is compared
            // as "". SequenceEqual requires equal length and equal bytes in order.
            return passwordhash != null && passwordhash.Length > 0 && passwordsalt != null
                && HashPassword(passwordsalt, password).SequenceEqual(passwordhash);
        }
    
        /// <summary>
        /// Puts the salt in front of the password before UTF-8 encoding. The result depends only on
        /// these two strings, which lets IsPasswordValid recompute it from the stored salt; for
        /// example, salt "abc" and password "pw" hash the bytes of "abcpw".
        /// </summary>
        private static byte[] HashPassword(string salt, string password)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password));
        }
    
        /// <summary>
        /// A new random token the person can log in with instead of nick and password.
        /// </summary>
        public void GenerateLoginToken()
        {
            // Replaces any earlier token on this object; 32 random bytes become 44 Base64
            // characters.
            logintoken = RandomText(32);
        }
    
        /// <summary>
        /// bytecount counts random bytes, not output characters. Base64 yields 4 characters for
        /// each started group of 3 bytes, so 16 bytes give 24 characters ending in "==" and 32
        /// bytes give 44 ending in "=".
        /// </summary>
        private static string RandomText(int bytecount)
        {
            var bytes = new byte[bytecount];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }
    
        /// <summary>
        /// Some two of the person's vacations overlap, counting the changes not yet saved in ctx.
        /// </summary>
        public bool VacationsOverlap(CsbehereDbContext ctx)
        {
            // Collects the person's vacations from two sources. The database query finds saved
            // ones by their stored person, and ctx.vacations.Local adds tracked ones not yet
            // saved; the null check skips new vacations with no personduty attached. Entities from
            // the query are tracked and can appear in both lists, so Distinct keeps one of each.
            // Saved rows marked for deletion still come back from the query, so the state filter
            // drops them.
            var vacs = ctx.vacations.Where(v => v.personduty.personid == personid).ToList()
                .Concat(ctx.vacations.Local.Where(v => v.personduty != null && v.personduty.personid == personid))
                .Where(v => ctx.Entry(v).State != EntityState.Deleted)
                .Distinct().ToList();
            // Compares every pair of distinct vacations as half-open spans: two overlap when each
            // starts before the other ends. Spans 1 to 5 and 4 to 8 overlap, since 1 < 8 and 4 <
            // 5, while 1 to 5 and 5 to 8 don't, since 5 < 5 fails. Fewer than two vacations give
            // false.
            return vacs.Any(a => vacs.Any(b => a != b && a.datetimefrom < b.datetimeto && b.datetimefrom < a.datetimeto));
        }
    
        /// <summary>
        /// The logged person (none meaning the system itself) may change this person's vacations.
        /// </summary>
        public bool HaveRightForVacationChanges(CsbehereDbContext ctx, int? loggedpersonid)
        {
            // A null loggedpersonid returns true before any query runs. Otherwise the database
            // must hold a visibleperson row with the logged person as master, this person as
            // related and canchangevacations set. Such rows added to ctx but not yet saved don't
            // count, and no row means false.
            return loggedpersonid == null || ctx.visiblepersons.Any(vp => vp.masterpersonid == loggedpersonid && vp.relatedpersonid == personid && vp.canchangevacations);
        }
    
        /// <summary>
        /// Gives an expression for filtering persons in a query. With a null loggedpersonid every
        /// person passes; otherwise a person passes when some row in its visiblepersons1 names the
        /// logged person as master. loggedpersonid is captured, so the query uses the value passed
        /// here.
        /// </summary>
        public static Expression<Func<person, bool>> VacationCanBeSeenBy_Expression(int? loggedpersonid)
        {
            return p => loggedpersonid == null || p.visiblepersons1.Any(vp => vp.masterpersonid == loggedpersonid);
        }
    
        /// <summary>
        /// Works like VacationCanBeSeenBy_Expression, but the matching row must also have
        /// canchangevacations set.
        /// </summary>
        public static Expression<Func<person, bool>> VacationCanBeEditedBy_Expression(int? loggedpersonid)
        {
            return p => loggedpersonid == null || p.visiblepersons1.Any(vp => vp.masterpersonid == loggedpersonid && vp.canchangevacations);
        }
    
        /// <summary>
        /// Areas some role of the person gives access to.
        /// </summary>
        public IEnumerable<area> allareas(CsbehereDbContext ctx)
        {
            // This stays a query and is not run here. It becomes a subquery inside the next
            // statement, so role ids and areas come from the database together.
            var roleids = ctx.person_allroles.Where(par => par.personid == personid).Select(par => par.roleid);
            // Roles granting AreaNoAccess are left out, and an area reached through several roles
            // appears once through Distinct. The ordering comes after Distinct, so it applies to
            // the final list. The query runs only when enumerated and again on each enumeration,
            // so ctx must not be disposed by then.
            return ctx.roleareas.Where(ra => roleids.Contains(ra.roleid) && ra.accesstype != AreaAccessType.AreaNoAccess)
                .Select(ra => ra.area).Distinct().OrderBy(a => a.name);
        }
    
        /// <summary>
        /// The person's named checkboxes; a missing one reads as null, writing null removes it.
        /// </summary>
        public personbitindexer checkboxes => new personbitindexer(this);
    
        /// <summary>
        /// The person's named numbers; a missing one reads as null, writing null removes it.
        /// </summary>
        public personintindexer ints => new personintindexer(this);
    
        /// <summary>
        /// The person's standard activity in each activity category, null where none is set.
        /// </summary>
        public personstdactivityindexer stdactivities => new personstdactivityindexer(this);
    
        /// <summary>
        /// Each read of person.checkboxes builds a fresh wrapper over the same person. The wrapper
        /// holds no values of its own, so every read and write goes straight to personbits.
        /// </summary>
        public class personbitindexer
        {
            private readonly person _person;
    
            internal personbitindexer(person p)
            {
                _person = p;
            }
    
            public bool? this[string name]
            {
                // Names are compared with ordinal, case-sensitive string equality over the
                // collection in memory. Two bits with the same name make SingleOrDefault throw, so
                // each name may occur at most once per person.
                get { return _person.personbits.SingleOrDefault(pb => pb.bitname == name)?.bitvalue; }
                // For a missing name, a value adds a bit that carries the person's current
                // personid; for an existing name, it overwrites the stored value. So
                // checkboxes["x"] = true adds a bit, = false then updates it and = null then
                // removes it.
                set
                {
                    var pb = _person.personbits.SingleOrDefault(b => b.bitname == name);
                    if (value == null)
                    {
                        if (pb != null)
                            _person.personbits.Remove(pb);
                    }
                    else if (pb == null)
                        _person.personbits.Add(new personbit { personid = _person.personid, bitname = name, bitvalue = value.Value });
                    else
                        pb.bitvalue = value.Value;
                }
            }
        }
    
        /// <summary>
        /// Mirrors personbitindexer for int values over personints, with the same lookup by name
        /// and the same add, update and remove rules.
        /// </summary>
        public class personintindexer
        {
            private readonly person _person;
    
            internal personintindexer(person p)
            {
                _person = p;
            }
    
            public int? this[string name]
            {
                // A stored 0 reads as 0, while a missing name reads as null, so zero and absence
                // stay distinct. Duplicate names make SingleOrDefault throw.
                get { return _person.personints.SingleOrDefault(pi => pi.intname == name)?.intvalue; }
                set
                {
                    // The add path copies personid as it is at this moment; on an unsaved person
                    // that is still the int default of 0.
                    var pi = _person.personints.SingleOrDefault(i => i.intname == name);
                    if (value == null)
                    {
                        if (pi != null)
                            _person.personints.Remove(pi);
                    }
                    else if (pi == null)
                        _person.personints.Add(new personint { personid = _person.personid, intname = name, intvalue = value.Value });
                    else
                        pi.intvalue = value.Value;
                }
            }
        }
    
        /// <summary>
        /// Keyed by activity category number rather than by name; the value is the activity object,
        /// not its number.
        /// </summary>
        public class personstdactivityindexer
        {
            private readonly person _person;
    
            internal personstdactivityindexer(person p)
            {
                _person = p;
            }
    
            public activity this[int actcatid]
            {
                // At most one row per category is allowed, because two rows for one actcatid make
                // SingleOrDefault throw.
                get { return _person.personstdactivities.SingleOrDefault(psa => psa.actcatid == actcatid)?.activity; }
                set
                {
                    // Setting null removes the category's row. Otherwise the code adds a row or
                    // replaces the row's activity, and it sets only the activity reference, not a
                    // separate activity number.
                    var psa = _person.personstdactivities.SingleOrDefault(a => a.actcatid == actcatid);
                    if (value == null)
                    {
                        if (psa != null)
                            _person.personstdactivities.Remove(psa);
                    }
                    else if (psa == null)
                        _person.personstdactivities.Add(new personstdactivity { personid = _person.personid, actcatid = actcatid, activity = value });
                    else
                        psa.activity = value;
                }
            }
        }
    
        #endregion
    }
}
