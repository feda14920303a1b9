/*
 * Gives the application typed access to its Entity Framework 6 database: entity sets, wrappers for
 * database functions, and access-rights and presence queries and actions built on them. Each
 * function wrapper turns every argument into a named ObjectParameter and sends it through
 * ObjectContext.ExecuteFunction, or through CreateQuery for composable functions; a null argument
 * becomes a parameter that carries only its CLR type. Output values come back through
 * ObjectParameters that the caller creates and then reads. The rights helpers combine roles, role
 * links and visibleperson rows, mostly in LINQ that runs in the database. SaveChanges first calls
 * setupcontext_person or setupcontext_unknown on the same open connection, using the
 * LoggedPersonId and LoggedPersonValid values that RemoveVacation sets.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using Lantavex.Entity;

    public partial class CsbehereDbContext : DbContext, ISaveExceptionClassifier, IDBContextWithEntityNotifications
    {
        public virtual DbSet<person_allroles> person_allroles { get; set; }
        public virtual DbSet<controller> controllers { get; set; }
    
        /// <summary>
        /// ExecuteFunction returns the number of rows that the provider reports as affected, not a
        /// value computed by the function; results that are needed come back through output
        /// ObjectParameters.
        /// </summary>
        public virtual int writepersonautoleave(Nullable<int> personid, Nullable<System.DateTime> leavetime)
        {
            // ObjectParameter needs a type even without a value. The type-only constructor sends a
            // database null of that type, so a null personid reaches the function as a typed NULL.
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            var leavetimeParameter = leavetime.HasValue ?
                new ObjectParameter("leavetime", leavetime) :
                new ObjectParameter("leavetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writepersonautoleave", personidParameter, leavetimeParameter);
        }
    
        /// <summary>
        /// dooropeningid is an output the caller creates, for example new
        /// ObjectParameter("dooropeningid", typeof(int)). After the call its Value holds what the
        /// function returned.
        /// </summary>
        public virtual int writeswdooropen(Nullable<int> controllerid, Nullable<int> personid, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter dooropeningid)
        {
            var controlleridParameter = controllerid.HasValue ?
                new ObjectParameter("controllerid", controllerid) :
                new ObjectParameter("controllerid", typeof(int));
    
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writeswdooropen", controlleridParameter, personidParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, dooropeningid);
        }
    
        /// <summary>
        /// The function reports the new authorization id through presauthid.
        /// TestAndAuthorizePresences reads it there and writes it into work time changes and
        /// vacations.
        /// </summary>
        public virtual int authorizepresence(Nullable<int> authorizedby, ObjectParameter presauthid)
        {
            var authorizedbyParameter = authorizedby.HasValue ?
                new ObjectParameter("authorizedby", authorizedby) :
                new ObjectParameter("authorizedby", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("authorizepresence", authorizedbyParameter, presauthid);
        }
    
        /// <summary>
        /// The int overload further down creates worktimechangeid itself and passes it here, so
        /// most callers use that overload instead.
        /// </summary>
        public virtual int deletelastworktimechange(Nullable<int> personid, ObjectParameter worktimechangeid)
        {
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deletelastworktimechange", personidParameter, worktimechangeid);
        }
    
        /// <summary>
        /// Returns two outputs, authenticationid and dooropeningid, which the caller must create
        /// before the call and read after it.
        /// </summary>
        public virtual int writeswaccess(Nullable<int> authentdeviceid, Nullable<short> authtype, Nullable<int> personid, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter authenticationid, ObjectParameter dooropeningid)
        {
            var authentdeviceidParameter = authentdeviceid.HasValue ?
                new ObjectParameter("authentdeviceid", authentdeviceid) :
                new ObjectParameter("authentdeviceid", typeof(int));
    
            var authtypeParameter = authtype.HasValue ?
                new ObjectParameter("authtype", authtype) :
                new ObjectParameter("authtype", typeof(short));
    
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writeswaccess", authentdeviceidParameter, authtypeParameter, personidParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, authenticationid, dooropeningid);
        }
    
        /// <summary>
        /// Byte arrays are tested against null, not with HasValue. An empty array is not null, so
        /// it is sent as a value.
        /// </summary>
        public virtual int writevissignal_bigint(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, Nullable<long> viscode, Nullable<System.DateTime> signaltime, Nullable<System.DateTime> responsetime, ObjectParameter signalid)
        {
            var devicetechidParameter = devicetechid.HasValue ?
                new ObjectParameter("devicetechid", devicetechid) :
                new ObjectParameter("devicetechid", typeof(short));
    
            // A null controllerserial becomes a typed binary NULL, just as the nullable numbers
            // do.
            var controllerserialParameter = controllerserial != null ?
                new ObjectParameter("controllerserial", controllerserial) :
                new ObjectParameter("controllerserial", typeof(byte[]));
    
            var keybinarydata1_deviceParameter = keybinarydata1_device != null ?
                new ObjectParameter("keybinarydata1_device", keybinarydata1_device) :
                new ObjectParameter("keybinarydata1_device", typeof(byte[]));
    
            var viscodeParameter = viscode.HasValue ?
                new ObjectParameter("viscode", viscode) :
                new ObjectParameter("viscode", typeof(long));
    
            var signaltimeParameter = signaltime.HasValue ?
                new ObjectParameter("signaltime", signaltime) :
                new ObjectParameter("signaltime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writevissignal_bigint", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, viscodeParameter, signaltimeParameter, responsetimeParameter, signalid);
        }
    
        /// <summary>
        /// Takes no parameters, so only the function name is passed.
        /// </summary>
        public virtual int deleteunauthorizedvacations()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deleteunauthorizedvacations");
        }
    
        /// <summary>
        /// SaveChanges calls this with LoggedPersonId just before each save. A null id is sent as
        /// an int NULL.
        /// </summary>
        public virtual int setupcontext_person(Nullable<int> personid)
        {
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("setupcontext_person", personidParameter);
        }
    
        /// <summary>
        /// SaveChanges calls this instead of setupcontext_person when no person has been set.
        /// </summary>
        public virtual int setupcontext_unknown()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("setupcontext_unknown");
        }
    
        /// <summary>
        /// The three commitvacationnotification_* wrappers share one shape: a single vacationid
        /// sent to the function that matches the outcome.
        /// </summary>
        public virtual int commitvacationnotification_alreadyauthorized(Nullable<int> vacationid)
        {
            var vacationidParameter = vacationid.HasValue ?
                new ObjectParameter("vacationid", vacationid) :
                new ObjectParameter("vacationid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("commitvacationnotification_alreadyauthorized", vacationidParameter);
        }
    
        public virtual int commitvacationnotification_finished(Nullable<int> vacationid)
        {
            var vacationidParameter = vacationid.HasValue ?
                new ObjectParameter("vacationid", vacationid) :
                new ObjectParameter("vacationid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("commitvacationnotification_finished", vacationidParameter);
        }
    
        public virtual int commitvacationnotification_notfound(Nullable<int> vacationid)
        {
            var vacationidParameter = vacationid.HasValue ?
                new ObjectParameter("vacationid", vacationid) :
                new ObjectParameter("vacationid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("commitvacationnotification_notfound", vacationidParameter);
        }
    
        /// <summary>
        /// The only parameter is an output: the function fills vacationid, which the caller reads
        /// from Value after the call.
        /// </summary>
        public virtual int startvacationnotification(ObjectParameter vacationid)
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("startvacationnotification", vacationid);
        }
    
        public virtual int deleteoldudpdata()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deleteoldudpdata");
        }
    
        /// <summary>
        /// Takes three inputs (time, nfcid, nick) and returns four outputs (canaccess, personid,
        /// authentdeviceid, controllerserialnr), all read from the caller's ObjectParameters after
        /// the call.
        /// </summary>
        public virtual int canaccess_nfc(Nullable<System.DateTime> time, byte[] nfcid, string nick, ObjectParameter canaccess, ObjectParameter personid, ObjectParameter authentdeviceid, ObjectParameter controllerserialnr)
        {
            var timeParameter = time.HasValue ?
                new ObjectParameter("time", time) :
                new ObjectParameter("time", typeof(System.DateTime));
    
            var nfcidParameter = nfcid != null ?
                new ObjectParameter("nfcid", nfcid) :
                new ObjectParameter("nfcid", typeof(byte[]));
    
            // A string argument is tested against null. An empty string is not null, so it is sent
            // as a value.
            var nickParameter = nick != null ?
                new ObjectParameter("nick", nick) :
                new ObjectParameter("nick", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("canaccess_nfc", timeParameter, nfcidParameter, nickParameter, canaccess, personid, authentdeviceid, controllerserialnr);
        }
    
        public virtual int writenfcaccess(Nullable<int> authentdeviceid, Nullable<int> personid, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter authenticationid, ObjectParameter dooropeningid)
        {
            var authentdeviceidParameter = authentdeviceid.HasValue ?
                new ObjectParameter("authentdeviceid", authentdeviceid) :
                new ObjectParameter("authentdeviceid", typeof(int));
    
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writenfcaccess", authentdeviceidParameter, personidParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, authenticationid, dooropeningid);
        }
    
        /// <summary>
        /// The DbFunction attribute maps this method to the store function, so it can also appear
        /// inside other LINQ-to-Entities queries. CreateQuery builds an Entity SQL call; nothing
        /// runs until the result is enumerated.
        /// </summary>
        [DbFunction("CsbehereDbContext", "persondutyactivityfundreferences")]
        public virtual IQueryable<persondutyactivityfundreferences_Result> persondutyactivityfundreferences(Nullable<System.DateTime> refdate)
        {
            var refdateParameter = refdate.HasValue ?
                new ObjectParameter("refdate", refdate) :
                new ObjectParameter("refdate", typeof(System.DateTime));
    
            // "@refdate" in the Entity SQL text binds to refdateParameter by name, so the two
            // names must match.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<persondutyactivityfundreferences_Result>("[CsbehereDbContext].[persondutyactivityfundreferences](@refdate)", refdateParameter);
        }
    
        [DbFunction("CsbehereDbContext", "computeauthentications")]
        public virtual IQueryable<computeauthentications_Result> computeauthentications(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
            // from and to are bound by name as @from and @to. Further LINQ operators compose onto
            // this query and run together with it in the database.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<computeauthentications_Result>("[CsbehereDbContext].[computeauthentications](@from, @to)", fromParameter, toParameter);
        }
    
        [DbFunction("CsbehereDbContext", "computeauthenticationsext")]
        public virtual IQueryable<computeauthenticationsext_Result> computeauthenticationsext(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<computeauthenticationsext_Result>("[CsbehereDbContext].[computeauthenticationsext](@from, @to)", fromParameter, toParameter);
        }
    
        /// <summary>
        /// The new or existing device id comes back in authentdeviceid. A null name or null
        /// keybinarydata1 is sent as a typed NULL.
        /// </summary>
        public virtual int createorupdateauthentdevice(Nullable<short> devicetechid, byte[] keybinarydata1, string name, Nullable<int> controllerid, Nullable<int> toareaid, ObjectParameter authentdeviceid)
        {
            var devicetechidParameter = devicetechid.HasValue ?
                new ObjectParameter("devicetechid", devicetechid) :
                new ObjectParameter("devicetechid", typeof(short));
    
            var keybinarydata1Parameter = keybinarydata1 != null ?
                new ObjectParameter("keybinarydata1", keybinarydata1) :
                new ObjectParameter("keybinarydata1", typeof(byte[]));
    
            var nameParameter = name != null ?
                new ObjectParameter("name", name) :
                new ObjectParameter("name", typeof(string));
    
            var controlleridParameter = controllerid.HasValue ?
                new ObjectParameter("controllerid", controllerid) :
                new ObjectParameter("controllerid", typeof(int));
    
            var toareaidParameter = toareaid.HasValue ?
                new ObjectParameter("toareaid", toareaid) :
                new ObjectParameter("toareaid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("createorupdateauthentdevice", devicetechidParameter, keybinarydata1Parameter, nameParameter, controlleridParameter, toareaidParameter, authentdeviceid);
        }
    
        public virtual int commitpersidchange(Nullable<int> persidid)
        {
            var persididParameter = persidid.HasValue ?
                new ObjectParameter("persidid", persidid) :
                new ObjectParameter("persidid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("commitpersidchange", persididParameter);
        }

        /// <summary>
        /// Both getters read names from the connection object only. Neither opens the connection or
        /// sends anything to the database.
        /// </summary>
        public string GetDataSource() => Database.Connection.DataSource;
        public string GetDatabase() => Database.Connection.Database;

        /// <summary>
        /// Calls computepersonshifts from three days before datefrom, so shifts that started up to
        /// three days earlier are also returned. The filter then keeps only shifts whose span
        /// overlaps [datefrom, datatoplus1). Example: datefrom is day 10 at 00:00 and datatoplus1
        /// is day 12. A shift from day 9 at 22:00 to day 10 at 06:00 is kept, while one ending
        /// exactly at day 10 00:00 is dropped because the comparison is strict.
        /// </summary>
        public IQueryable<computepersonshifts_Result> computepersonshiftsreal(DateTime datefrom, DateTime datatoplus1) =>
            computepersonshifts(datefrom.AddDays(-3), datatoplus1)
            .Where(r => datefrom < r.maxdatetimeto && r.mindatetimefrom < datatoplus1)
            ;

        /// <summary>
        /// Only entity validation failures count as showable. Every other exception returns false
        /// with a null message, so callers must handle it themselves.
        /// </summary>
        public bool IsUserShowableException(Exception ex, out string usermessage)
        {
            if (ex is System.Data.Entity.Validation.DbEntityValidationException dbe)
            {
                // The SelectMany flattens all errors of all entities into one message per line.
                // Example: two invalid entities with one error each give "msg1\nmsg2". A
                // validation exception with no errors still returns true, with an empty string.
                usermessage = string.Join("\n", dbe.EntityValidationErrors.SelectMany(eve => eve.ValidationErrors, (eve, ve) => ve.ErrorMessage));
                return true;
            }
            usermessage = null;
            return false;
        }

        /// <summary>
        /// Controller-objects that are connected with roles of this person filtered by rolecontroller.canOpenDoor
        /// </summary>
        /// <param name="personid">only Controller-objects corresponding to this person are included</param>
        public IQueryable<controller> AllowedControllersForPerson(int personid) =>
            controllers.Where(
                c => person_allroles.Any(r => r.personid == personid && r.role.rolecontrollers.Any(rc => rc.canOpenDoor && rc.controllerid == c.controllerid))
            );

        /// <summary>
        /// Roles of a set together give access to devices: by areas (Level2: the device leads into an
        /// area of the role, or out of all areas under its no-area rule) or by devices (Level3).
        /// Each device comes with the roles that give it.
        /// </summary>
        public IEnumerable<IGrouping<authentdevice, role>> GetAccessibleDevices(int[] roleids)
        {
            // The roles are loaded with roleareas, roledevices and rolenoarea included because
            // RoleGivesAccess reads these navigations in memory. Ids that match no role are
            // ignored.
            var rolelist = roles.Where(r => roleids.Contains(r.roleid)).Include(r => r.roleareas).Include(r => r.roledevices).Include(r => r.rolenoarea).ToList();
            // All devices are loaded into memory, since RoleGivesAccess is plain C# and cannot be
            // translated to SQL.
            var devices = authentdevices.ToList();
            // Pairs each role with every device it grants, then groups by device. The context
            // gives one object per tracked device, so roles A and B that both grant device D end
            // up in a single group, D: {A, B}. Devices that no role grants do not appear, and an
            // empty roleids array gives an empty result.
            return rolelist.SelectMany(r => devices.Where(d => RoleGivesAccess(r, d)), (r, d) => new { r, d })
                .GroupBy(rd => rd.d, rd => rd.r);
        }

        /// <summary>
        /// Decides access for one role and one device, entirely from the role's loaded navigations.
        /// </summary>
        private static bool RoleGivesAccess(role r, authentdevice d)
        {
            switch (r.accesscontroltype)
            {
                case AccessControlLevel.Level2:
                    // A device that leads into no area needs a rolenoarea row whose accesstype is
                    // not NoAccess. Otherwise the role needs a rolearea for the device's toareaid
                    // that is not AreaNoAccess.
                    return d.toareaid == null
                        ? r.rolenoarea != null && r.rolenoarea.accesstype != NoAreaAccessType.NoAccess
                        : r.roleareas.Any(ra => ra.areaid == d.toareaid && ra.accesstype != AreaAccessType.AreaNoAccess);
                case AccessControlLevel.Level3:
                    // At Level3 only explicit roledevice entries count, and the role's areas are
                    // ignored.
                    return r.roledevices.Any(rd => rd.authentdeviceid == d.authentdeviceid && rd.accesstype != DeviceAccessType.DeviceNoAccess);
                // Any other access control level grants no device.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Controllers whose doors roles of the set may open remotely, each with those roles.
        /// </summary>
        public IEnumerable<controllerandroles> AllowedControllersForRoles(int[] roleids) =>
            rolecontrollers.Where(rc => rc.canOpenDoor && roleids.Contains(rc.roleid))
                .GroupBy(rc => rc.controllerid)
                .Select(g => new controllerandroles { controller = g.Select(rc => rc.controller).FirstOrDefault(), roles = g.Select(rc => rc.role) })
                .ToList();

        /// <summary>
        /// The result row of AllowedControllersForRoles: one controller together with the roles in
        /// the set that may open its door.
        /// </summary>
        public class controllerandroles
        {
            /// <summary>
            /// Taken from the first rolecontroller of the group. Every member of a group has the
            /// same controllerid.
            /// </summary>
            public controller controller { get; set; }
            /// <summary>
            /// Holds the roles of every matching rolecontroller for this controller.
            /// </summary>
            public IEnumerable<role> roles { get; set; }
        }

        /// <summary>
        /// People the person may see; without a person (the system itself) everybody.
        /// </summary>
        public IQueryable<person> GetVisiblePersons(int? loggedpersonid) =>
            loggedpersonid == null ? persons : persons.Where(p => visiblepersons.Any(vp => vp.masterpersonid == loggedpersonid && vp.relatedpersonid == p.personid));

        /// <summary>
        /// States of the people the person may see.
        /// </summary>
        public IQueryable<personstate> GetVisiblePeople(int? loggedpersonid) =>
            loggedpersonid == null ? personstates : personstates.Where(ps => visiblepersons.Any(vp => vp.masterpersonid == loggedpersonid && vp.relatedpersonid == ps.personid));

        /// <summary>
        /// Visible people now in some area.
        /// </summary>
        public IEnumerable<personstate> GetPresentPeople(int? loggedpersonid) => GetVisiblePeople(loggedpersonid).Where(ps => ps.toareaid != null).ToList();

        /// <summary>
        /// The mirror of GetPresentPeople: visible person states with no toareaid. The list is
        /// built at once, so the query runs when this method is called.
        /// </summary>
        public IEnumerable<personstate> GetAbsentPeople(int? loggedpersonid) => GetVisiblePeople(loggedpersonid).Where(ps => ps.toareaid == null).ToList();

        /// <summary>
        /// The person may change the pass presences of personid; without a person (the system
        /// itself) always.
        /// </summary>
        public bool CanPersonChangePassPresenceOfOtherPerson(int? loggedpersonid, int personid) =>
            loggedpersonid == null || visiblepersons.Any(vp => vp.masterpersonid == loggedpersonid && vp.relatedpersonid == personid && vp.canchangepasspresence);

        /// <summary>
        /// As CanPersonChangePassPresenceOfOtherPerson, for all of personids at once.
        /// </summary>
        public static bool CanPersonChangePassPresenceOfOtherPersons_Static(int? loggedpersonid, IEnumerable<int> personids)
        {
            // A null loggedpersonid is the system itself. It is allowed everything and the
            // database is not queried.
            if (loggedpersonid == null)
                return true;
            // Duplicates are removed so that the count matches distinct ids. Example: [5, 5, 7]
            // gives 2 ids, so two matching visibleperson rows are needed. The check compares a row
            // count, so it relies on one row per master and related person pair.
            var ids = personids.Distinct().ToList();
            // A short-lived context of its own lets this method be static. With an empty personids
            // the count is 0 == 0, which returns true.
            using (var ctx = new CsbehereDbContext())
                return ctx.visiblepersons.Count(vp => vp.masterpersonid == loggedpersonid && vp.canchangepasspresence && ids.Contains(vp.relatedpersonid)) == ids.Count;
        }

        /// <summary>
        /// The people whose pass presences the person may change, as relatedpersonid.
        /// </summary>
        public IQueryable<visibleperson> GetPersonsWithChangablePassPresence(int loggedpersonid) =>
            visiblepersons.Where(vp => vp.masterpersonid == loggedpersonid && vp.canchangepasspresence);

        /// <summary>
        /// The people whose vacations (block presences) the person may change.
        /// </summary>
        public IEnumerable<int> GetPersonIdsWithChangableBlockPresence(int loggedpersonid) =>
            visiblepersons.Where(vp => vp.masterpersonid == loggedpersonid && vp.canchangevacations).Select(vp => vp.relatedpersonid).ToList();

        /// <summary>
        /// Authorizes the work time changes and vacations with one new presence authorization of
        /// authorizedby, in the database, after checking that none of them is authorized yet and that
        /// authorizedby may change the passes or vacations of their people. Entities of them that
        /// the context tracks must be reloaded to see it.
        /// </summary>
        public void TestAndAuthorizePresences(int[] wtcids, int[] vacids, int? authorizedby)
        {
            // The no-tracking projections read the current database state, not entities this
            // context already tracks, and only the fields the checks need.
            var wtcs = worktimechanges.AsNoTracking().Where(w => wtcids.Contains(w.worktimechangeid)).Select(w => new { w.worktimechangeid, w.personid, w.presauthid }).ToList();
            // The vacation's person is reached through personduty, so its personid comes from that
            // navigation.
            var vacs = vacations.AsNoTracking().Where(v => vacids.Contains(v.vacationid)).Select(v => new { v.vacationid, v.personduty.personid, v.presauthid }).ToList();
            // Compares the rows found with the distinct ids requested, so duplicate ids are
            // allowed. Example: wtcids [1, 1, 2] where only 1 exists gives 1 != 2, and the method
            // throws.
            if (wtcs.Count != wtcids.Distinct().Count() || vacs.Count != vacids.Distinct().Count())
                throw new InvalidOperationException("Některé z autorizovaných záznamů již neexistují.");
            // No record may already carry a presence authorization; if one does, the method throws
            // before anything is written.
            if (wtcs.Any(w => w.presauthid != null) || vacs.Any(v => v.presauthid != null))
                throw new InvalidOperationException("Některé z autorizovaných záznamů již byly autorizovány.");
            // With a null authorizedby the rights check is skipped, and authorizepresence receives
            // a NULL authorizer.
            if (authorizedby != null)
            {
                // Turns the rights query into a set, so each later Contains check is a lookup in
                // memory.
                var passpeople = new HashSet<int>(GetPersonsWithChangablePassPresence(authorizedby.Value).Select(vp => vp.relatedpersonid));
                var vacpeople = new HashSet<int>(GetPersonIdsWithChangableBlockPresence(authorizedby.Value));
                // A work time change without a personid always fails this check. Pass rights cover
                // work time changes and vacation rights cover vacations.
                if (wtcs.Any(w => w.personid == null || !passpeople.Contains(w.personid.Value)) || vacs.Any(v => !vacpeople.Contains(v.personid)))
                    throw new InvalidOperationException("Nemáte právo autorizovat všechny vybrané záznamy.");
            }
            // Empty id arrays pass all the checks above. They return here, so no authorization row
            // is created for nothing.
            if (!wtcs.Any() && !vacs.Any())
                return;

            // Joins a transaction that is already running instead of starting a second one. Only a
            // transaction started here is committed or disposed here.
            var owntransaction = Database.CurrentTransaction == null ? Database.BeginTransaction() : null;
            try
            {
                // A type-only int parameter, which authorizepresence fills with the new
                // authorization id.
                var presauthid = new ObjectParameter("presauthid", typeof(int));
                authorizepresence(authorizedby, presauthid);
                foreach (var w in wtcs)
                    Database.ExecuteSqlCommand("update worktimechanges set presauthid = @p0 where worktimechangeid = @p1", presauthid.Value, w.worktimechangeid);
                foreach (var v in vacs)
                    Database.ExecuteSqlCommand("update vacations set presauthid = @p0 where vacationid = @p1", presauthid.Value, v.vacationid);
                // Reached only when every update succeeded. On an exception the finally block
                // disposes the transaction without a commit, which rolls the work back.
                owntransaction?.Commit();
            }
            finally
            {
                owntransaction?.Dispose();
            }
        }

        /// <summary>
        /// Deletes the person's last work time change; returns its id, or null when he has none.
        /// </summary>
        public int? deletelastworktimechange(int personid)
        {
            // This overload creates the output parameter itself, so callers do not need to handle
            // an ObjectParameter.
            var worktimechangeid = new ObjectParameter("worktimechangeid", typeof(int));
            // Overload resolution picks the two-parameter function wrapper, with personid
            // converted to int?.
            deletelastworktimechange(personid, worktimechangeid);
            // The function's output value is converted by IntFromParam into the returned id.
            return IntFromParam(worktimechangeid);
        }

        /// <summary>
        /// Removes the vacation; the next save tells the database that byperson removed it.
        /// </summary>
        public void RemoveVacation(vacation vac, int? byperson)
        {
            // These values take effect at the next SaveChanges, which passes them to
            // setupcontext_person before saving. The removal itself is only marked here and is not
            // saved.
            LoggedPersonId = byperson;
            LoggedPersonValid = true;
            vacations.Remove(vac);
        }

        /// <summary>
        /// Saves without validating the entities, unless the vacations of some person whose vacations
        /// changed would overlap; then nothing is saved and false is returned.
        /// </summary>
        public bool SaveChangesWithoutValidationAndWithVacationOverlapCheck()
        {
            // Only added or modified vacations are checked, so deleted ones are left out. A
            // vacation whose personduty or person is not loaded is skipped, and Distinct checks
            // each person once.
            var changedpersons = ChangeTracker.Entries<vacation>()
                .Where(e => e.State == EntityState.Added || e.State == EntityState.Modified)
                .Select(e => e.Entity.personduty?.person)
                .Where(p => p != null).Distinct().ToList();
            // When any overlap is found, nothing is saved and the pending changes stay in the
            // context.
            if (changedpersons.Any(p => p.VacationsOverlap(this)))
                return false;

            // The previous setting is kept so the finally block can restore it, even when
            // SaveChanges throws.
            var validate = Configuration.ValidateOnSaveEnabled;
            Configuration.ValidateOnSaveEnabled = false;
            try
            {
                // This is the overridden SaveChanges, so the setupcontext call also happens on
                // this path.
                SaveChanges();
            }
            finally
            {
                Configuration.ValidateOnSaveEnabled = validate;
            }
            return true;
        }

        /// <summary>
        /// For every pair whose sourceid a person has in the source numbering set, gives that person
        /// destid in the destination set, unless he or another person already has an id there.
        /// Saves at once.
        /// </summary>
        public void FillOneExternalIdByOtherExternalId(int sourcepersidsetid, int destpersidsetid, IEnumerable<t_extidpair> pairs)
        {
            // The list is fetched before grouping, so the grouping runs in memory. When several
            // rows share one source id, the first row's person is used.
            var sources = persids.Where(pid => pid.persidsetid == sourcepersidsetid).ToList()
                .GroupBy(pid => pid.persid1).ToDictionary(g => g.Key, g => g.First().personid);
            var dests = persids.Where(pid => pid.persidsetid == destpersidsetid).ToList();
            // The persons who already have an id in the destination set.
            var havingdest = new HashSet<int>(dests.Select(pid => pid.personid));
            // The destination ids already taken by some person.
            var useddest = new HashSet<string>(dests.Select(pid => pid.persid1));
            foreach (var pair in pairs)
            {
                // A pair is applied only if its sourceid is known, the person has no destination
                // id yet, and destid is still free. Example: pairs (A, X) and (B, X) give X to A's
                // person, and the second pair is skipped.
                if (sources.TryGetValue(pair.sourceid, out var personid) && !havingdest.Contains(personid) && !useddest.Contains(pair.destid))
                {
                    // The new id is marked as the person's main id in the destination set.
                    persids.Add(new persid { persidsetid = destpersidsetid, personid = personid, persid1 = pair.destid, ismain = true });
                    // Both sets are updated at once, so later pairs in the same call see this
                    // assignment.
                    havingdest.Add(personid);
                    useddest.Add(pair.destid);
                }
            }
            // A single save through the overridden SaveChanges stores all the new ids together.
            SaveChanges();
        }

        /// <summary>
        /// One mapping from an id in the source set to the id the same person should get in the
        /// destination set.
        /// </summary>
        public class t_extidpair
        {
            public string sourceid { get; set; }
            public string destid { get; set; }
        }

        /// <summary>
        /// The code a MIVEZO reader gives for a Mifare chip: the last four bytes of its UID as stored
        /// (the UID bytes reversed), for a UID of 4 or 7 bytes.
        /// </summary>
        public static IEnumerable<byte> GetMIVEZOCodeFromMifare(byte[] uid)
        {
            // Any other length throws ArgumentException, with the actual length in the message.
            if (uid.Length != 4 && uid.Length != 7)
                throw new ArgumentException("UID čipu Mifare musí mít 4 nebo 7 bajtů, má " + uid.Length + ".", nameof(uid));
            // Returns the last four bytes: for a 7-byte UID the bytes at indices 3 to 6, for a
            // 4-byte UID all of them. The result is a lazy sequence over the caller's array, so
            // changes to the array made before enumeration show up in it.
            return uid.Skip(uid.Length - 4);
        }

        /// <summary>
        /// A transaction of this context, committed by the caller and otherwise rolled back on
        /// dispose.
        /// </summary>
        public TransactionForNotifications BeginTransaction()
        {
            // The new wrapper is stored in _currentTransaction and replaces any earlier reference
            // held there.
            return _currentTransaction = new TransactionForNotifications(Database.BeginTransaction());
        }

        /// <summary>
        /// Tells the database who makes the changes before saving them (the person named by
        /// RemoveVacation, else unknown), so its triggers can record it. The connection is kept open
        /// over the save so that the session keeps that information.
        /// </summary>
        public override int SaveChanges()
        {
            // The connection is opened here only if it is not already open, and it is closed
            // afterwards only in that case. A connection the caller opened stays open.
            var opened = Database.Connection.State != System.Data.ConnectionState.Open;
            if (opened)
                Database.Connection.Open();
            try
            {
                // setupcontext_person is used once a person has been set, as RemoveVacation does;
                // otherwise setupcontext_unknown.
                if (LoggedPersonValid)
                    setupcontext_person(LoggedPersonId);
                else
                    setupcontext_unknown();
                // The base save runs on the same open connection, so the session information set
                // by the call above applies to this save.
                return base.SaveChanges();
            }
            finally
            {
                if (opened)
                    Database.Connection.Close();
            }
        }
    }
}
