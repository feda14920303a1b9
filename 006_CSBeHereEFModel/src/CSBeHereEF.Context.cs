namespace CSBeHereEFModel
{
    using System;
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
        /// Every stored procedure wrapper below follows the same rule. When a nullable argument has
        /// no value, the ObjectParameter is built from the type alone, so the procedure receives a
        /// typed database NULL. Passing null as the value would leave EF without a type to bind.
        /// The int returned by ExecuteFunction is the affected-row count that EF reports, not a
        /// result from the procedure.
        /// </summary>
        public virtual int writepersonautoleave(Nullable<int> personid, Nullable<System.DateTime> leavetime)
        {
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            var leavetimeParameter = leavetime.HasValue ?
                new ObjectParameter("leavetime", leavetime) :
                new ObjectParameter("leavetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writepersonautoleave", personidParameter, leavetimeParameter);
        }
    
        /// <summary>
        /// dooropeningid is an output parameter. The caller must create it with the name
        /// "dooropeningid" and a type, and read its Value only after this call returns. The name
        /// must match the procedure's parameter, or EF cannot bind it.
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
    
        public virtual int authorizepresence(Nullable<int> authorizedby, ObjectParameter presauthid)
        {
            var authorizedbyParameter = authorizedby.HasValue ?
                new ObjectParameter("authorizedby", authorizedby) :
                new ObjectParameter("authorizedby", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("authorizepresence", authorizedbyParameter, presauthid);
        }
    
        public virtual int deletelastworktimechange(Nullable<int> personid, ObjectParameter worktimechangeid)
        {
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deletelastworktimechange", personidParameter, worktimechangeid);
        }
    
        /// <summary>
        /// authenticationid and dooropeningid are both caller-created output parameters, read after
        /// the call. Their order in the ExecuteFunction call follows the procedure's signature.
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
        /// For the byte array and string arguments, the null test is a reference check. An empty
        /// array is still passed as a value, not as NULL.
        /// </summary>
        public virtual int writevissignal_bigint(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, Nullable<long> viscode, Nullable<System.DateTime> signaltime, Nullable<System.DateTime> responsetime, ObjectParameter signalid)
        {
            var devicetechidParameter = devicetechid.HasValue ?
                new ObjectParameter("devicetechid", devicetechid) :
                new ObjectParameter("devicetechid", typeof(short));
    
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
    
        public virtual int deleteunauthorizedvacations()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deleteunauthorizedvacations");
        }
    
        public virtual int setupcontext_person(Nullable<int> personid)
        {
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("setupcontext_person", personidParameter);
        }
    
        public virtual int setupcontext_unknown()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("setupcontext_unknown");
        }
    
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
        /// vacationid is only an output parameter, so the procedure itself picks the vacation. Its
        /// Value is how the caller learns which one was chosen before calling one of the
        /// commitvacationnotification_ methods.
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
        /// The time, nfcid and nick values go in. The access decision, the person, the device and
        /// the controller serial come back through the four output parameters, which the caller
        /// must create with matching names and types.
        /// </summary>
        public virtual int canaccess_nfc(Nullable<System.DateTime> time, byte[] nfcid, string nick, ObjectParameter canaccess, ObjectParameter personid, ObjectParameter authentdeviceid, ObjectParameter controllerserialnr)
        {
            var timeParameter = time.HasValue ?
                new ObjectParameter("time", time) :
                new ObjectParameter("time", typeof(System.DateTime));
    
            var nfcidParameter = nfcid != null ?
                new ObjectParameter("nfcid", nfcid) :
                new ObjectParameter("nfcid", typeof(byte[]));
    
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
        /// DbFunction maps this method to the store function, so it can be composed inside LINQ
        /// queries. CreateQuery only builds the query, and nothing runs until the result is
        /// enumerated.
        /// </summary>
        [DbFunction("CsbehereDbContext", "persondutyactivityfundreferences")]
        public virtual IQueryable<persondutyactivityfundreferences_Result> persondutyactivityfundreferences(Nullable<System.DateTime> refdate)
        {
            var refdateParameter = refdate.HasValue ?
                new ObjectParameter("refdate", refdate) :
                new ObjectParameter("refdate", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<persondutyactivityfundreferences_Result>("[CsbehereDbContext].[persondutyactivityfundreferences](@refdate)", refdateParameter);
        }
    
        /// <summary>
        /// Both bounds go through as typed parameters. A missing bound is sent as NULL, and how
        /// NULL is treated is up to the store function.
        /// </summary>
        [DbFunction("CsbehereDbContext", "computeauthentications")]
        public virtual IQueryable<computeauthentications_Result> computeauthentications(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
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
        /// The output authentdeviceid returns the id of the device that was created or updated.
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
        /// These read the connection's DataSource and Database properties and take no other action.
        /// </summary>
        public string GetDataSource() => Database.Connection.DataSource;
        public string GetDatabase() => Database.Connection.Database;

        /// <summary>
        /// Widens the window to the left because a shift that ends inside the range can start
        /// before datefrom. computepersonshifts is queried from three days earlier, and the Where
        /// then keeps only shifts that overlap [datefrom, datatoplus1). The bounds are strict, so a
        /// shift ending exactly at datefrom, or starting exactly at datatoplus1, is left out.
        /// Example: datefrom = the 10th, datatoplus1 = the 12th, so the query starts on the 7th. A
        /// shift from 22:00 on the 9th to 06:00 on the 10th is kept. A shift that began more than
        /// three days before datefrom is never returned, even if it still overlaps.
        /// </summary>
        public IQueryable<computepersonshifts_Result> computepersonshiftsreal(DateTime datefrom, DateTime datatoplus1) =>
            computepersonshifts(datefrom.AddDays(-3), datatoplus1)
            .Where(r => datefrom < r.maxdatetimeto && r.mindatetimefrom < datatoplus1)
            ;

        /// <summary>
        /// Only entity validation failures count as showable. Every ValidationErrors message across
        /// all failing entities is joined with "\n", so a failure with two invalid properties gives
        /// two lines. Any other exception, including the database errors raised by the stored
        /// procedures above, returns false with a null message, and the caller must handle it some
        /// other way.
        /// </summary>
        public bool IsUserShowableException(Exception ex, out string usermessage)
        {
            // The pattern match also binds dbe, so the check and the cast cannot drift apart when
            // this branch is edited.
            if (ex is System.Data.Entity.Validation.DbEntityValidationException dbe)
            {
                // SelectMany flattens in entity order and then in error order within each entity,
                // so the message order follows EntityValidationErrors.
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
    }
}
