namespace CSBeHereEFModel
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    
    public partial class CsbehereDbContext : DbContext
    {
        /// <summary>
        /// GlobalConnectionString is read once, when the context is constructed. Changing the
        /// property affects only contexts created afterwards; contexts already open keep the
        /// connection they started with.
        /// </summary>
        public CsbehereDbContext()
            : base(GlobalConnectionString)
        {
        }
    
        /// <summary>
        /// The entity connection string every new context uses: by default the connection string
        /// named CsbehereDbContext in the program's config file.
        /// </summary>
        public static string GlobalConnectionString { get; set; } = "name=CsbehereDbContext";
    
        /// <summary>
        /// The model comes from the metadata named in the entity connection string, not from code.
        /// If EF tries to build a model by convention, as it does when given a plain connection
        /// string without metadata, this throws. That stops a context from running against a model
        /// that does not match the database.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// The sets are virtual so derived contexts or test doubles can override them. DbContext
        /// assigns every public settable DbSet property when the context is constructed, so none of
        /// them is null on a new instance.
        /// </summary>
        public virtual DbSet<activity> activities { get; set; }
        public virtual DbSet<activitycategory> activitycategories { get; set; }
        public virtual DbSet<activityxform> activityxforms { get; set; }
        public virtual DbSet<addin> addins { get; set; }
        public virtual DbSet<advancedschedule> advancedschedules { get; set; }
        public virtual DbSet<area> areas { get; set; }
        public virtual DbSet<authentdevice> authentdevices { get; set; }
        public virtual DbSet<authenticationexport> authenticationexports { get; set; }
        public virtual DbSet<authentication> authentications { get; set; }
        public virtual DbSet<BakalariSetting> BakalariSettings { get; set; }
        public virtual DbSet<controllerdoorstate> controllerdoorstates { get; set; }
        public virtual DbSet<dooropening> dooropenings { get; set; }
        public virtual DbSet<controllerlog> controllerlogs { get; set; }
        public virtual DbSet<corruptedchipreading> corruptedchipreadings { get; set; }
        public virtual DbSet<csbehereglobal> csbehereglobals { get; set; }
        public virtual DbSet<devgroupactivity> devgroupactivities { get; set; }
        public virtual DbSet<devicegroup> devicegroups { get; set; }
        public virtual DbSet<discardedsdentry> discardedsdentries { get; set; }
        public virtual DbSet<district> districts { get; set; }
        public virtual DbSet<EdookitSetting> EdookitSettings { get; set; }
        public virtual DbSet<EduPageSetting> EduPageSettings { get; set; }
        public virtual DbSet<effauthentication> effauthentications { get; set; }
        public virtual DbSet<exceptionlog> exceptionlogs { get; set; }
        public virtual DbSet<executioninfo> executioninfoes { get; set; }
        public virtual DbSet<externalfreedayblock> externalfreedayblocks { get; set; }
        public virtual DbSet<externalholiday> externalholidays { get; set; }
        public virtual DbSet<freeblockcat> freeblockcats { get; set; }
        public virtual DbSet<freedayblock> freedayblocks { get; set; }
        public virtual DbSet<freedayimportmapping> freedayimportmappings { get; set; }
        public virtual DbSet<freedayimportmappings_district> freedayimportmappings_district { get; set; }
        public virtual DbSet<globalbit> globalbits { get; set; }
        public virtual DbSet<globalint> globalints { get; set; }
        public virtual DbSet<globalpersongroup> globalpersongroups { get; set; }
        public virtual DbSet<globalstring> globalstrings { get; set; }
        public virtual DbSet<globalteam> globalteams { get; set; }
        public virtual DbSet<holiday> holidays { get; set; }
        public virtual DbSet<innerexceptionlog> innerexceptionlogs { get; set; }
        public virtual DbSet<persid> persids { get; set; }
        public virtual DbSet<persidset> persidsets { get; set; }
        public virtual DbSet<person_allactivities> person_allactivities { get; set; }
        public virtual DbSet<person_module_accesses> person_module_accesses { get; set; }
        public virtual DbSet<personauthdevfavourite> personauthdevfavourites { get; set; }
        public virtual DbSet<personbit> personbits { get; set; }
        public virtual DbSet<personcontrollerfavourite> personcontrollerfavourites { get; set; }
        public virtual DbSet<personduty> personduties { get; set; }
        public virtual DbSet<personduty_activityxform> personduty_activityxforms { get; set; }
        public virtual DbSet<persondutyactivity> persondutyactivities { get; set; }
        public virtual DbSet<persondutymonthactivitysum> persondutymonthactivitysums { get; set; }
        public virtual DbSet<persondutymonthworksum> persondutymonthworksums { get; set; }
        public virtual DbSet<persondutyschedule> persondutyschedules { get; set; }
        public virtual DbSet<persondutytemplate> persondutytemplates { get; set; }
        public virtual DbSet<persongridoption> persongridoptions { get; set; }
        public virtual DbSet<persongridsort> persongridsorts { get; set; }
        public virtual DbSet<persongridwidth> persongridwidths { get; set; }
        public virtual DbSet<persongroupalias> persongroupaliases { get; set; }
        public virtual DbSet<persongroup> persongroups { get; set; }
        public virtual DbSet<personint> personints { get; set; }
        public virtual DbSet<personkeyassignmenthistory> personkeyassignmenthistories { get; set; }
        public virtual DbSet<personkeycat> personkeycats { get; set; }
        public virtual DbSet<personkey> personkeys { get; set; }
        public virtual DbSet<personmaillog_blockpresence> personmaillog_blockpresence { get; set; }
        public virtual DbSet<personmaillog_shiftbegin> personmaillog_shiftbegin { get; set; }
        public virtual DbSet<personmaillog> personmaillogs { get; set; }
        public virtual DbSet<personmail> personmails { get; set; }
        public virtual DbSet<personmodulefavourite> personmodulefavourites { get; set; }
        public virtual DbSet<person> persons { get; set; }
        public virtual DbSet<personsettingsarea> personsettingsareas { get; set; }
        public virtual DbSet<personsettingsauthentdevice> personsettingsauthentdevices { get; set; }
        public virtual DbSet<personsettingspersongroup> personsettingspersongroups { get; set; }
        public virtual DbSet<personsettingsperson> personsettingspersons { get; set; }
        public virtual DbSet<personsettingsset> personsettingssets { get; set; }
        public virtual DbSet<personsettingsteam> personsettingsteams { get; set; }
        public virtual DbSet<personsettingsterminal> personsettingsterminals { get; set; }
        public virtual DbSet<personstate> personstates { get; set; }
        public virtual DbSet<personstdactivity> personstdactivities { get; set; }
        public virtual DbSet<personswdevice> personswdevices { get; set; }
        public virtual DbSet<presenceauthorization> presenceauthorizations { get; set; }
        public virtual DbSet<relocationrule> relocationrules { get; set; }
        public virtual DbSet<role_keepvacationintervals> role_keepvacationintervals { get; set; }
        public virtual DbSet<rolearea> roleareas { get; set; }
        public virtual DbSet<rolecontrolaccess> rolecontrolaccesses { get; set; }
        public virtual DbSet<rolecontroller> rolecontrollers { get; set; }
        public virtual DbSet<roledevice> roledevices { get; set; }
        public virtual DbSet<rolemoduleaccess> rolemoduleaccesses { get; set; }
        public virtual DbSet<rolenoarea> rolenoareas { get; set; }
        public virtual DbSet<rolerole> roleroles { get; set; }
        public virtual DbSet<role> roles { get; set; }
        public virtual DbSet<roleterminalbutton> roleterminalbuttons { get; set; }
        public virtual DbSet<scheduledjob> scheduledjobs { get; set; }
        public virtual DbSet<shift> shifts { get; set; }
        public virtual DbSet<signal> signals { get; set; }
        public virtual DbSet<smtpsetting> smtpsettings { get; set; }
        public virtual DbSet<SOLSetting> SOLSettings { get; set; }
        public virtual DbSet<Stravne5Settings> Stravne5Settings { get; set; }
        public virtual DbSet<Stravne5WSSettings> Stravne5WSSettings { get; set; }
        public virtual DbSet<teamalias> teamaliases { get; set; }
        public virtual DbSet<team> teams { get; set; }
        public virtual DbSet<terminal_buttons> terminal_buttons { get; set; }
        public virtual DbSet<terminal> terminals { get; set; }
        public virtual DbSet<udpdata_received> udpdata_received { get; set; }
        public virtual DbSet<udpdata_sent> udpdata_sent { get; set; }
        public virtual DbSet<vacation> vacations { get; set; }
        public virtual DbSet<visibleperson> visiblepersons { get; set; }
        public virtual DbSet<weekschedcategory> weekschedcategories { get; set; }
        public virtual DbSet<weekschedule> weekschedules { get; set; }
        public virtual DbSet<wiegandbutton> wiegandbuttons { get; set; }
        public virtual DbSet<worktimechange> worktimechanges { get; set; }
        public virtual DbSet<worktimerounding> worktimeroundings { get; set; }
        public virtual DbSet<zone> zones { get; set; }
    
        /// <summary>
        /// Calls the writewiegand26access function import. authenticationid and dooropeningid are
        /// output parameters: the caller creates them, they are passed through unchanged, and their
        /// Value is read after the call. The int returned is the row count that ExecuteFunction
        /// reports.
        /// </summary>
        public virtual int writewiegand26access(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] wiegand26, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter authenticationid, ObjectParameter dooropeningid, Nullable<float> chipreadmeandt, Nullable<float> chipreadstandarddev, Nullable<byte> discardedbits, byte[] rawwieganddata)
        {
            // A null argument still gets a parameter. One built from a type alone carries a
            // database NULL but tells EF the parameter's type, so every parameter the function
            // import declares is still supplied. The same pattern repeats for every nullable
            // argument below.
            var devicetechidParameter = devicetechid.HasValue ?
                new ObjectParameter("devicetechid", devicetechid) :
                new ObjectParameter("devicetechid", typeof(short));
    
            // Byte arrays are tested only for null, not for length. A zero-length array is sent as
            // an empty binary value, not as NULL.
            var controllerserialParameter = controllerserial != null ?
                new ObjectParameter("controllerserial", controllerserial) :
                new ObjectParameter("controllerserial", typeof(byte[]));
    
            var keybinarydata1_deviceParameter = keybinarydata1_device != null ?
                new ObjectParameter("keybinarydata1_device", keybinarydata1_device) :
                new ObjectParameter("keybinarydata1_device", typeof(byte[]));
    
            var wiegand26Parameter = wiegand26 != null ?
                new ObjectParameter("wiegand26", wiegand26) :
                new ObjectParameter("wiegand26", typeof(byte[]));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            // The chip-read figures are floats. A missing figure becomes NULL, not 0, so "not
            // measured" and "measured as zero" stay apart.
            var chipreadmeandtParameter = chipreadmeandt.HasValue ?
                new ObjectParameter("chipreadmeandt", chipreadmeandt) :
                new ObjectParameter("chipreadmeandt", typeof(float));
    
            var chipreadstandarddevParameter = chipreadstandarddev.HasValue ?
                new ObjectParameter("chipreadstandarddev", chipreadstandarddev) :
                new ObjectParameter("chipreadstandarddev", typeof(float));
    
            // discardedbits is a byte, 0 to 255. Values outside that range cannot reach the
            // procedure through this signature.
            var discardedbitsParameter = discardedbits.HasValue ?
                new ObjectParameter("discardedbits", discardedbits) :
                new ObjectParameter("discardedbits", typeof(byte));
    
            var rawwieganddataParameter = rawwieganddata != null ?
                new ObjectParameter("rawwieganddata", rawwieganddata) :
                new ObjectParameter("rawwieganddata", typeof(byte[]));
    
            // Each parameter name must match the name the function import declares. Renaming an
            // argument string above breaks the call at run time, not at compile time.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writewiegand26access", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, wiegand26Parameter, acceptedParameter, requesttimeParameter, responsetimeParameter, authenticationid, dooropeningid, chipreadmeandtParameter, chipreadstandarddevParameter, discardedbitsParameter, rawwieganddataParameter);
        }
    
        /// <summary>
        /// Same shape as writewiegand26access, but the credential is a 64-bit viscode. It sends no
        /// chip-read statistics, discarded bits or raw data.
        /// </summary>
        public virtual int writevisaccess_bigint(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, Nullable<long> viscode, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter authenticationid, ObjectParameter dooropeningid)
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
    
            // A missing viscode is sent as a typed NULL of long, not as zero.
            var viscodeParameter = viscode.HasValue ?
                new ObjectParameter("viscode", viscode) :
                new ObjectParameter("viscode", typeof(long));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            // As with the other write calls, the caller's authenticationid and dooropeningid
            // instances are the ones the procedure fills.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writevisaccess_bigint", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, viscodeParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, authenticationid, dooropeningid);
        }
    
        /// <summary>
        /// Terminal variant. It identifies the event by terminal button and person key instead of
        /// device and controller serial. Only authenticationid comes back; there is no
        /// dooropeningid.
        /// </summary>
        public virtual int writeterminalaccess(Nullable<int> terminalbuttonid, Nullable<int> personkeyid, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter authenticationid)
        {
            var terminalbuttonidParameter = terminalbuttonid.HasValue ?
                new ObjectParameter("terminalbuttonid", terminalbuttonid) :
                new ObjectParameter("terminalbuttonid", typeof(int));
    
            var personkeyidParameter = personkeyid.HasValue ?
                new ObjectParameter("personkeyid", personkeyid) :
                new ObjectParameter("personkeyid", typeof(int));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writeterminalaccess", terminalbuttonidParameter, personkeyidParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, authenticationid);
        }
    
        /// <summary>
        /// Like writewiegand26access, but the credential is the fullem byte array. It sends no
        /// chip-read statistics or raw data.
        /// </summary>
        public virtual int writefullemaccess(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] fullem, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, ObjectParameter authenticationid, ObjectParameter dooropeningid)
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
    
            // A null fullem is sent as NULL; an empty array is sent as an empty value.
            var fullemParameter = fullem != null ?
                new ObjectParameter("fullem", fullem) :
                new ObjectParameter("fullem", typeof(byte[]));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writefullemaccess", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, fullemParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, authenticationid, dooropeningid);
        }
    
        /// <summary>
        /// The widest access call. The output parameters sit between chipreadstandarddev and
        /// setactivity in the signature, so callers using positional arguments must keep that
        /// position.
        /// </summary>
        public virtual int writefullrfidaccess(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] fullrfid, Nullable<bool> accepted, Nullable<System.DateTime> requesttime, Nullable<System.DateTime> responsetime, Nullable<float> chipreadmeandt, Nullable<float> chipreadstandarddev, ObjectParameter authenticationid, ObjectParameter dooropeningid, Nullable<bool> setactivity, Nullable<int> activityid, Nullable<int> prevactivityid, Nullable<bool> setarea, Nullable<int> areaid, Nullable<byte> discardedbits, byte[] rawwieganddata)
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
    
            var fullrfidParameter = fullrfid != null ?
                new ObjectParameter("fullrfid", fullrfid) :
                new ObjectParameter("fullrfid", typeof(byte[]));
    
            var acceptedParameter = accepted.HasValue ?
                new ObjectParameter("accepted", accepted) :
                new ObjectParameter("accepted", typeof(bool));
    
            var requesttimeParameter = requesttime.HasValue ?
                new ObjectParameter("requesttime", requesttime) :
                new ObjectParameter("requesttime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            var chipreadmeandtParameter = chipreadmeandt.HasValue ?
                new ObjectParameter("chipreadmeandt", chipreadmeandt) :
                new ObjectParameter("chipreadmeandt", typeof(float));
    
            var chipreadstandarddevParameter = chipreadstandarddev.HasValue ?
                new ObjectParameter("chipreadstandarddev", chipreadstandarddev) :
                new ObjectParameter("chipreadstandarddev", typeof(float));
    
            // setactivity and setarea are nullable flags. Null is sent as NULL, not as false, so
            // the procedure receives three distinct states for each.
            var setactivityParameter = setactivity.HasValue ?
                new ObjectParameter("setactivity", setactivity) :
                new ObjectParameter("setactivity", typeof(bool));
    
            // activityid and prevactivityid are passed independently; nothing here checks them
            // against setactivity or against each other.
            var activityidParameter = activityid.HasValue ?
                new ObjectParameter("activityid", activityid) :
                new ObjectParameter("activityid", typeof(int));
    
            var prevactivityidParameter = prevactivityid.HasValue ?
                new ObjectParameter("prevactivityid", prevactivityid) :
                new ObjectParameter("prevactivityid", typeof(int));
    
            var setareaParameter = setarea.HasValue ?
                new ObjectParameter("setarea", setarea) :
                new ObjectParameter("setarea", typeof(bool));
    
            // areaid is not checked against setarea here; any combination reaches the procedure as
            // given.
            var areaidParameter = areaid.HasValue ?
                new ObjectParameter("areaid", areaid) :
                new ObjectParameter("areaid", typeof(int));
    
            var discardedbitsParameter = discardedbits.HasValue ?
                new ObjectParameter("discardedbits", discardedbits) :
                new ObjectParameter("discardedbits", typeof(byte));
    
            var rawwieganddataParameter = rawwieganddata != null ?
                new ObjectParameter("rawwieganddata", rawwieganddata) :
                new ObjectParameter("rawwieganddata", typeof(byte[]));
    
            // authenticationid and dooropeningid are the caller's own objects. Their Value is set
            // on those same instances once the call returns.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writefullrfidaccess", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, fullrfidParameter, acceptedParameter, requesttimeParameter, responsetimeParameter, chipreadmeandtParameter, chipreadstandarddevParameter, authenticationid, dooropeningid, setactivityParameter, activityidParameter, prevactivityidParameter, setareaParameter, areaidParameter, discardedbitsParameter, rawwieganddataParameter);
        }
    
        /// <summary>
        /// Records a signal rather than an access. It has no accepted flag, uses signaltime where
        /// the access calls use requesttime, and returns only signalid.
        /// </summary>
        public virtual int writewiegand26signal(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] wiegand26, Nullable<System.DateTime> signaltime, Nullable<System.DateTime> responsetime, Nullable<float> chipreadmeandt, Nullable<float> chipreadstandarddev, Nullable<byte> discardedbits, byte[] rawwieganddata, ObjectParameter signalid)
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
    
            var wiegand26Parameter = wiegand26 != null ?
                new ObjectParameter("wiegand26", wiegand26) :
                new ObjectParameter("wiegand26", typeof(byte[]));
    
            // A null signaltime is sent as NULL; no current time is filled in here.
            var signaltimeParameter = signaltime.HasValue ?
                new ObjectParameter("signaltime", signaltime) :
                new ObjectParameter("signaltime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            var chipreadmeandtParameter = chipreadmeandt.HasValue ?
                new ObjectParameter("chipreadmeandt", chipreadmeandt) :
                new ObjectParameter("chipreadmeandt", typeof(float));
    
            var chipreadstandarddevParameter = chipreadstandarddev.HasValue ?
                new ObjectParameter("chipreadstandarddev", chipreadstandarddev) :
                new ObjectParameter("chipreadstandarddev", typeof(float));
    
            var discardedbitsParameter = discardedbits.HasValue ?
                new ObjectParameter("discardedbits", discardedbits) :
                new ObjectParameter("discardedbits", typeof(byte));
    
            var rawwieganddataParameter = rawwieganddata != null ?
                new ObjectParameter("rawwieganddata", rawwieganddata) :
                new ObjectParameter("rawwieganddata", typeof(byte[]));
    
            // signalid is last in both the signature and the call. It is the caller's instance and
            // holds the procedure's output after the call.
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writewiegand26signal", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, wiegand26Parameter, signaltimeParameter, responsetimeParameter, chipreadmeandtParameter, chipreadstandarddevParameter, discardedbitsParameter, rawwieganddataParameter, signalid);
        }
    
        /// <summary>
        /// Full RFID counterpart of writewiegand26signal, with the same parameters except that
        /// fullrfid replaces wiegand26.
        /// </summary>
        public virtual int writefullrfidsignal(Nullable<short> devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] fullrfid, Nullable<System.DateTime> signaltime, Nullable<System.DateTime> responsetime, Nullable<float> chipreadmeandt, Nullable<float> chipreadstandarddev, Nullable<byte> discardedbits, byte[] rawwieganddata, ObjectParameter signalid)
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
    
            var fullrfidParameter = fullrfid != null ?
                new ObjectParameter("fullrfid", fullrfid) :
                new ObjectParameter("fullrfid", typeof(byte[]));
    
            var signaltimeParameter = signaltime.HasValue ?
                new ObjectParameter("signaltime", signaltime) :
                new ObjectParameter("signaltime", typeof(System.DateTime));
    
            var responsetimeParameter = responsetime.HasValue ?
                new ObjectParameter("responsetime", responsetime) :
                new ObjectParameter("responsetime", typeof(System.DateTime));
    
            var chipreadmeandtParameter = chipreadmeandt.HasValue ?
                new ObjectParameter("chipreadmeandt", chipreadmeandt) :
                new ObjectParameter("chipreadmeandt", typeof(float));
    
            var chipreadstandarddevParameter = chipreadstandarddev.HasValue ?
                new ObjectParameter("chipreadstandarddev", chipreadstandarddev) :
                new ObjectParameter("chipreadstandarddev", typeof(float));
    
            var discardedbitsParameter = discardedbits.HasValue ?
                new ObjectParameter("discardedbits", discardedbits) :
                new ObjectParameter("discardedbits", typeof(byte));
    
            var rawwieganddataParameter = rawwieganddata != null ?
                new ObjectParameter("rawwieganddata", rawwieganddata) :
                new ObjectParameter("rawwieganddata", typeof(byte[]));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writefullrfidsignal", devicetechidParameter, controllerserialParameter, keybinarydata1_deviceParameter, fullrfidParameter, signaltimeParameter, responsetimeParameter, chipreadmeandtParameter, chipreadstandarddevParameter, discardedbitsParameter, rawwieganddataParameter, signalid);
        }
    
        /// <summary>
        /// The only input is the controller serial. A null serial is sent as NULL rather than
        /// rejected here.
        /// </summary>
        public virtual int writecontrollerwakeup(byte[] controllerserial)
        {
            var controllerserialParameter = controllerserial != null ?
                new ObjectParameter("controllerserial", controllerserial) :
                new ObjectParameter("controllerserial", typeof(byte[]));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("writecontrollerwakeup", controllerserialParameter);
        }
    
        /// <summary>
        /// wtcid is an output parameter the caller supplies. Each of the three inputs may be NULL
        /// and is sent that way.
        /// </summary>
        public virtual int deletepresence(Nullable<int> deletedbypersonid, Nullable<int> authenticationid, Nullable<short> changetype, ObjectParameter wtcid)
        {
            var deletedbypersonidParameter = deletedbypersonid.HasValue ?
                new ObjectParameter("deletedbypersonid", deletedbypersonid) :
                new ObjectParameter("deletedbypersonid", typeof(int));
    
            var authenticationidParameter = authenticationid.HasValue ?
                new ObjectParameter("authenticationid", authenticationid) :
                new ObjectParameter("authenticationid", typeof(int));
    
            // changetype is a short. A null value is sent as a typed NULL, not 0.
            var changetypeParameter = changetype.HasValue ?
                new ObjectParameter("changetype", changetype) :
                new ObjectParameter("changetype", typeof(short));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deletepresence", deletedbypersonidParameter, authenticationidParameter, changetypeParameter, wtcid);
        }
    
        /// <summary>
        /// delcnt is an output parameter read after the call. Nothing here checks daycount, so
        /// zero, negative or null values reach the procedure unchanged.
        /// </summary>
        public virtual int deletejobhistory(Nullable<int> daycount, ObjectParameter delcnt)
        {
            var daycountParameter = daycount.HasValue ?
                new ObjectParameter("daycount", daycount) :
                new ObjectParameter("daycount", typeof(int));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("deletejobhistory", daycountParameter, delcnt);
        }
    
        /// <summary>
        /// setpresence has no output parameters. from and to are passed as given; their order is
        /// not checked here.
        /// </summary>
        public virtual int setpresence(Nullable<int> loggedpersonid, Nullable<int> personid, Nullable<int> persondutyid, Nullable<int> areaid, Nullable<int> activityid, Nullable<System.DateTime> from, Nullable<System.DateTime> to, Nullable<short> wtctype, string note)
        {
            var loggedpersonidParameter = loggedpersonid.HasValue ?
                new ObjectParameter("loggedpersonid", loggedpersonid) :
                new ObjectParameter("loggedpersonid", typeof(int));
    
            var personidParameter = personid.HasValue ?
                new ObjectParameter("personid", personid) :
                new ObjectParameter("personid", typeof(int));
    
            var persondutyidParameter = persondutyid.HasValue ?
                new ObjectParameter("persondutyid", persondutyid) :
                new ObjectParameter("persondutyid", typeof(int));
    
            var areaidParameter = areaid.HasValue ?
                new ObjectParameter("areaid", areaid) :
                new ObjectParameter("areaid", typeof(int));
    
            var activityidParameter = activityid.HasValue ?
                new ObjectParameter("activityid", activityid) :
                new ObjectParameter("activityid", typeof(int));
    
            // A null from or to is sent as NULL, not replaced by a boundary date.
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
            var wtctypeParameter = wtctype.HasValue ?
                new ObjectParameter("wtctype", wtctype) :
                new ObjectParameter("wtctype", typeof(short));
    
            // Only null becomes NULL. An empty note is sent as an empty string, so the two stay
            // distinct in the database.
            var noteParameter = note != null ?
                new ObjectParameter("note", note) :
                new ObjectParameter("note", typeof(string));
    
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("setpresence", loggedpersonidParameter, personidParameter, persondutyidParameter, areaidParameter, activityidParameter, fromParameter, toParameter, wtctypeParameter, noteParameter);
        }
    
        /// <summary>
        /// Takes no parameters and returns the row count that ExecuteFunction reports.
        /// </summary>
        public virtual int importexternalholidays()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("importexternalholidays");
        }
    
        /// <summary>
        /// Takes no parameters and returns the row count that ExecuteFunction reports, the same as
        /// importexternalholidays.
        /// </summary>
        public virtual int importexternalfreedayblocks()
        {
            return ((IObjectContextAdapter)this).ObjectContext.ExecuteFunction("importexternalfreedayblocks");
        }
    
        /// <summary>
        /// The DbFunction attribute lets this method be composed into LINQ to Entities queries. Its
        /// namespace and name must match the bracketed names in the Entity SQL string below. A
        /// direct call only builds a deferred query; nothing runs until the result is enumerated.
        /// </summary>
        [DbFunction("CsbehereDbContext", "vacationlengthtab")]
        public virtual IQueryable<Nullable<double>> vacationlengthtab(Nullable<int> persondutyid, Nullable<System.DateTime> datefrom, Nullable<System.DateTime> dateto, Nullable<decimal> timefrom, Nullable<decimal> timeto)
        {
            var persondutyidParameter = persondutyid.HasValue ?
                new ObjectParameter("persondutyid", persondutyid) :
                new ObjectParameter("persondutyid", typeof(int));
    
            var datefromParameter = datefrom.HasValue ?
                new ObjectParameter("datefrom", datefrom) :
                new ObjectParameter("datefrom", typeof(System.DateTime));
    
            var datetoParameter = dateto.HasValue ?
                new ObjectParameter("dateto", dateto) :
                new ObjectParameter("dateto", typeof(System.DateTime));
    
            // timefrom and timeto are decimals. A null value is sent as a typed NULL of decimal,
            // not 0.
            var timefromParameter = timefrom.HasValue ?
                new ObjectParameter("timefrom", timefrom) :
                new ObjectParameter("timefrom", typeof(decimal));
    
            var timetoParameter = timeto.HasValue ?
                new ObjectParameter("timeto", timeto) :
                new ObjectParameter("timeto", typeof(decimal));
    
            // Each @name in the Entity SQL needs an ObjectParameter with the same name, or the
            // query fails when executed. Result rows are nullable doubles, so callers must handle
            // null entries.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<Nullable<double>>("[CsbehereDbContext].[vacationlengthtab](@persondutyid, @datefrom, @dateto, @timefrom, @timeto)", persondutyidParameter, datefromParameter, datetoParameter, timefromParameter, timetoParameter);
        }
    
        /// <summary>
        /// Same parameters and result type as vacationlengthtab, and the same attribute-to-string
        /// naming rule. The query is also deferred until enumerated.
        /// </summary>
        [DbFunction("CsbehereDbContext", "vacationlengthtab_hours")]
        public virtual IQueryable<Nullable<double>> vacationlengthtab_hours(Nullable<int> persondutyid, Nullable<System.DateTime> datefrom, Nullable<System.DateTime> dateto, Nullable<decimal> timefrom, Nullable<decimal> timeto)
        {
            var persondutyidParameter = persondutyid.HasValue ?
                new ObjectParameter("persondutyid", persondutyid) :
                new ObjectParameter("persondutyid", typeof(int));
    
            var datefromParameter = datefrom.HasValue ?
                new ObjectParameter("datefrom", datefrom) :
                new ObjectParameter("datefrom", typeof(System.DateTime));
    
            var datetoParameter = dateto.HasValue ?
                new ObjectParameter("dateto", dateto) :
                new ObjectParameter("dateto", typeof(System.DateTime));
    
            var timefromParameter = timefrom.HasValue ?
                new ObjectParameter("timefrom", timefrom) :
                new ObjectParameter("timefrom", typeof(decimal));
    
            var timetoParameter = timeto.HasValue ?
                new ObjectParameter("timeto", timeto) :
                new ObjectParameter("timeto", typeof(decimal));
    
            // The attribute and the bracketed name here must both say vacationlengthtab_hours. A
            // mismatch only shows when the query runs.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<Nullable<double>>("[CsbehereDbContext].[vacationlengthtab_hours](@persondutyid, @datefrom, @dateto, @timefrom, @timeto)", persondutyidParameter, datefromParameter, datetoParameter, timefromParameter, timetoParameter);
        }
    
        /// <summary>
        /// Deferred like the other composable functions. from and to may be NULL and are sent as
        /// typed NULLs. Each row materializes as computepersonshifts_Result.
        /// </summary>
        [DbFunction("CsbehereDbContext", "computepersonshifts")]
        public virtual IQueryable<computepersonshifts_Result> computepersonshifts(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
            // The @from and @to placeholders must keep the names given to the ObjectParameters
            // above.
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<computepersonshifts_Result>("[CsbehereDbContext].[computepersonshifts](@from, @to)", fromParameter, toParameter);
        }
    
        /// <summary>
        /// Same parameter handling as computepersonshifts. Rows materialize as
        /// computeblockpresence_Result once the query is enumerated.
        /// </summary>
        [DbFunction("CsbehereDbContext", "computeblockpresence")]
        public virtual IQueryable<computeblockpresence_Result> computeblockpresence(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<computeblockpresence_Result>("[CsbehereDbContext].[computeblockpresence](@from, @to)", fromParameter, toParameter);
        }
    
        /// <summary>
        /// Same parameter handling as computepersonshifts. Rows materialize as
        /// computeshiftinstances_Result once the query is enumerated.
        /// </summary>
        [DbFunction("CsbehereDbContext", "computeshiftinstances")]
        public virtual IQueryable<computeshiftinstances_Result> computeshiftinstances(Nullable<System.DateTime> from, Nullable<System.DateTime> to)
        {
            var fromParameter = from.HasValue ?
                new ObjectParameter("from", from) :
                new ObjectParameter("from", typeof(System.DateTime));
    
            var toParameter = to.HasValue ?
                new ObjectParameter("to", to) :
                new ObjectParameter("to", typeof(System.DateTime));
    
            return ((IObjectContextAdapter)this).ObjectContext.CreateQuery<computeshiftinstances_Result>("[CsbehereDbContext].[computeshiftinstances](@from, @to)", fromParameter, toParameter);
        }
    }
}
