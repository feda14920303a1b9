/*
 * Wraps the database's access-check functions and logging procedures for a door-access data model,
 * and exposes lazily built indexers, per-machine settings, backup and connection-string handling.
 * Access checks send a single scalar SELECT through Database.SqlQuery and read one row; the write
 * methods create ObjectParameter outputs, pass them to stored-procedure overloads and turn the
 * filled values into nullable ints. Enum arguments are cast to short before they reach those
 * overloads. The indexers receive this context, so they share its lifetime and tracked state. A
 * static connection string is read and rebuilt through EntityConnectionStringBuilder.
 */
namespace CSBeHereEFModel
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.Entity.Core.Objects;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Validation;
    using System.Linq;

    public partial class CsbehereDbContext : DbContext, Lantavex.Entity.ISaveExceptionClassifier, Lantavex.Entity.IDBContextWithEntityNotifications
    {
        /// <summary>
        /// Each indexer field stays null until its property is first read; the property then builds
        /// it once with this context and caches it.
        /// </summary>
        private globalstringsindexer _globalstringindexer;
        private globalteamindexer _globalteamindexer;
        private globalbitindexer _globalbitindexer;
        private globalintindexer _globalintindexer;
        private globalpersongroupindexer _globalpersongroupindexer;
        private bool LoggedPersonValid;
        private int? LoggedPersonId;
        private Lantavex.Entity.TransactionForNotifications _currentTransaction;

        /// <summary>
        /// Settings rows keyed by machine name; GetMyComputerSettings searches them, or adds a row
        /// if none matches.
        /// </summary>
        public virtual DbSet<computersetting> computersettings { get; set; }

        /// <summary>
        /// The server function's short result is cast straight to CanAccessResult, so the numeric
        /// codes must match the enum values. Single throws if the query yields no row or more than
        /// one.
        /// </summary>
        public CanAccessResult canaccessnow_wiegand26(DeviceTechId device_techid, byte[] device_keybinarydata, byte[] wiegand26data)
        {
            // Wiegand 26 frames hold 24 data bits between two parity bits, so exactly three bytes
            // are accepted; any other length fails before the query runs.
            if (wiegand26data.Length != 3)
                throw new System.ArgumentException("wrong length", "wiegand26data");

            return (CanAccessResult)Database.SqlQuery<short>("select dbo.canaccess_wiegand26(getdate(), @p0, @p1, @p2)", device_techid, device_keybinarydata, wiegand26data).Single();
        }

        public CanAccessResult canaccessnow_mivezo(DeviceTechId device_techid, byte[] device_keybinarydata, uint viscode)
        {
            // The uint is widened to long so codes above int.MaxValue, such as 4000000000, arrive
            // as a positive bigint; SQL Server's cast to binary(4) then keeps its low four bytes.
            return (CanAccessResult)Database.SqlQuery<short>("select dbo.canaccess_viscode(getdate(), @p0, @p1, cast(@p2 as binary(4)))", device_techid, device_keybinarydata, (long)viscode).Single();
        }

        public bool canaccessnow(int authentdeviceid, int personid)
        {
            // The pad check takes a device id and a person id rather than raw key data, and it
            // returns a plain bool instead of a result code.
            return Database.SqlQuery<bool>("select dbo.canaccess_pad(getdate(), @p0, @p1)", authentdeviceid, personid).Single();
        }

        public bool canaccessat(System.DateTime dt, int authentdeviceid, int personid)
        {
            // Same check as canaccessnow, but evaluated at the given time instead of the server
            // clock, so a schedule can be tested for past or future moments.
            return Database.SqlQuery<bool>("select dbo.canaccess_pad(@p0, @p1, @p2)", dt, authentdeviceid, personid).Single();
        }

        public CanAccessResult canaccessnow_fullem(DeviceTechId device_techid, byte[] device_keybinarydata, byte[] fullem)
        {
            // The full EM payload must be exactly five bytes; other lengths throw before the
            // database is queried.
            if (fullem.Length != 5)
                throw new System.ArgumentException("wrong length", "fullem");

            return (CanAccessResult)Database.SqlQuery<short>("select dbo.canaccess_fullem(getdate(), @p0, @p1, @p2)", device_techid, device_keybinarydata, fullem).Single();
        }

        public bool canaccessnow_terminal(int terminalbuttonid, int personid)
        {
            return Database.SqlQuery<bool>("select dbo.canaccess_ptb(getdate(), @p0, @p1)", terminalbuttonid, personid).Single();
        }

        public CanAccessResult canaccessnow_fullrfid(DeviceTechId device_techid, byte[] device_keybinarydata, byte[] fullrfiddata)
        {
            return (CanAccessResult)Database.SqlQuery<short>("select dbo.canaccess_fullrfid(getdate(), @p0, @p1, @p2)", device_techid, device_keybinarydata, fullrfiddata).Single();
        }

        /// <summary>
        /// Unlike the other checks, this calls a stored procedure with output parameters and copies
        /// the person, device and controller serial number out of them.
        /// </summary>
        public bool canaccessnow_nfc(byte[] nfcid, string nick, out int personid, out int authentdeviceid, out byte[] serialnr)
        {
            var canaccess = new ObjectParameter("canaccess", typeof(bool));
            var personidp = new ObjectParameter("personid", typeof(int));
            var authentdeviceidp = new ObjectParameter("authentdeviceid", typeof(int));
            var serialnrp = new ObjectParameter("controllerserialnr", typeof(byte[]));
            // The first argument is passed as null. The outputs are read only after this call
            // returns, because the procedure is what fills them.
            this.canaccess_nfc(null, nfcid, nick, canaccess, personidp, authentdeviceidp, serialnrp);
            // The int casts require non-null person and device outputs; only the serial number is
            // checked for DBNull.
            personid = (int)personidp.Value;
            authentdeviceid = (int)authentdeviceidp.Value;
            if (!Convert.IsDBNull(serialnrp.Value))
                serialnr = (byte[])serialnrp.Value;
            else
                serialnr = null;

            return (bool)canaccess.Value;
        }

        /// <summary>
        /// Relaxes validation for modified entities only: errors carrying the marker message
        /// "xxxForeign_key_restriction" are dropped, and any other error still fails.
        /// </summary>
        protected override DbEntityValidationResult ValidateEntity(System.Data.Entity.Infrastructure.DbEntityEntry entityEntry, IDictionary<object, object> items)
        {
            var result = base.ValidateEntity(entityEntry, items);
            // Results for valid entries, and for added or deleted entries, pass through unchanged.
            if (result.IsValid || entityEntry.State != System.Data.Entity.EntityState.Modified)
                return result;

            // The new result's IsValid depends on the errors that remain, so an entry whose only
            // errors were the marker becomes valid.
            return new DbEntityValidationResult(entityEntry, result.ValidationErrors.Where(v => v.ErrorMessage != "xxxForeign_key_restriction"));
        }

        /// <summary>
        /// Converts an output parameter to int?, mapping DBNull (no row written) to null so callers
        /// can tell "not created" from an id.
        /// </summary>
        private int? IntFromParam(ObjectParameter p)
        {
            if (!Convert.IsDBNull(p.Value))
                return (int)p.Value;
            else
                return null;
        }

        /// <summary>
        /// Returns the ids of the authentication row and the door-opening row that the procedure
        /// reports; either may be null.
        /// </summary>
        public (int? authenticationid, int? dooropening) writewiegand26access(
            DeviceTechId devicetechid, byte[] controllerserial, byte[] keybinarydata1_device,
            byte[] wiegand26, bool accepted,
            DateTime? requesttime, DateTime? responsetime, float? meanDt, float? bitStd, byte? discardedbits, byte[] rawwieganddata)
        {
            if (wiegand26.Length != 3)
                throw new System.ArgumentException("wrong wiegand26 length", "wiegand26");

            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            var dooropeningid = new ObjectParameter("dooropeningid", typeof(int));
            // The DeviceTechId is cast to short for the procedure overload, and the two
            // ObjectParameters receive the new ids.
            writewiegand26access((short)devicetechid, controllerserial, keybinarydata1_device, wiegand26, accepted, requesttime, responsetime, authenticationid, dooropeningid, meanDt, bitStd, discardedbits, rawwieganddata);

            return (IntFromParam(authenticationid), IntFromParam(dooropeningid));
        }

        public (int? authenticationid, int? dooropening) writevisaccess(DeviceTechId devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, uint viscode, bool accepted,
            DateTime? requesttime, DateTime? responsetime)
        {
            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            var dooropeningid = new ObjectParameter("dooropeningid", typeof(int));
            // Sends the uint viscode to the bigint variant of the procedure so its full unsigned
            // range survives.
            writevisaccess_bigint((short)devicetechid, controllerserial, keybinarydata1_device, viscode, accepted, requesttime, responsetime, authenticationid, dooropeningid);
            return (IntFromParam(authenticationid), IntFromParam(dooropeningid));
        }

        public int writeterminalaccess(int terminalbuttonid, int personkeyid, bool accepted, DateTime? requesttime, DateTime? responsetime)
        {
            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            writeterminalaccess(terminalbuttonid, personkeyid, accepted, requesttime, responsetime, authenticationid);
            // Convert.ToInt32 is used here instead of IntFromParam, so the caller always gets an
            // int, not a nullable.
            return Convert.ToInt32(authenticationid.Value);
        }

        public (int? authenticationid, int? dooropening) writeswaccess(int authentdeviceid, AuthType authtype,
            int personid, bool accepted, DateTime? requesttime, DateTime? responsetime)
        {
            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            var dooropeningid = new ObjectParameter("dooropeningid", typeof(int));
            // AuthType is cast to short, as DeviceTechId is elsewhere, to match the procedure's
            // parameter type.
            writeswaccess(authentdeviceid, (short)authtype, personid, accepted, requesttime, responsetime, authenticationid, dooropeningid);
            return (IntFromParam(authenticationid), IntFromParam(dooropeningid));
        }
        public int writeswdooropen(int controllerid, int? personid, bool accepted, DateTime? requesttime, DateTime? responsetime)
        {
            // The output parameter is named dooropeningid, and its value is what this method
            // returns, despite the local variable's name.
            var authenticationid = new ObjectParameter("dooropeningid", typeof(int));
            writeswdooropen(controllerid, personid, accepted, requesttime, responsetime, authenticationid);
            return Convert.ToInt32(authenticationid.Value);
        }

        public (int? authenticationid, int? dooropening) writefullemaccess(DeviceTechId devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] fullem, bool accepted,
    DateTime? requesttime, DateTime? responsetime)
        {
            // The same five-byte rule as canaccessnow_fullem applies before anything is logged.
            if (fullem.Length != 5)
                throw new System.ArgumentException("wrong length", "fullem");


            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            var dooropeningid = new ObjectParameter("dooropeningid", typeof(int));
            writefullemaccess((short)devicetechid, controllerserial, keybinarydata1_device, fullem, accepted, requesttime, responsetime, authenticationid, dooropeningid);
            return (IntFromParam(authenticationid), IntFromParam(dooropeningid));
        }



        /// <summary>
        /// No length check is done here; the RFID payload goes to the procedure as given.
        /// </summary>
        public (int? authenticationid, int? dooropening) writefullrfidaccess(DeviceTechId devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] fullrfid, bool accepted,
            float meanDt, float bitStd, byte? discardedbits, byte[] rawwieganddata, DateTime? requesttime, DateTime? responsetime,
            bool setactivity, int? activityid, int? prevactivityid,
            bool setarea, int? areaid
            )
        {
            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            var dooropeningid = new ObjectParameter("dooropeningid", typeof(int));
            // The procedure overload takes its arguments in a different order from this method:
            // the times come before meanDt and bitStd, and discardedbits and rawwieganddata come
            // last. The float-to-float? casts select that overload.
            writefullrfidaccess((short)devicetechid, controllerserial, keybinarydata1_device, fullrfid, accepted, requesttime, responsetime, (float?)meanDt, (float?)bitStd, authenticationid, dooropeningid, setactivity, activityid, prevactivityid, setarea, areaid, discardedbits, rawwieganddata);
            return (IntFromParam(authenticationid), IntFromParam(dooropeningid));
        }


        /// <summary>
        /// Logs a signal rather than an access; it returns the new signal id and applies the same
        /// three-byte rule as the other Wiegand 26 methods.
        /// </summary>
        public int writewiegand26signal(DeviceTechId devicetechid, byte[] controllerserial, byte[]keybinarydata1_device, byte[] wiegand26, DateTime signaltime, DateTime responsetime, float chipreadmeandt, float chipreadstandarddev, byte? discardedbits, byte[] rawwieganddata)
        {
            if (wiegand26.Length != 3)
                throw new System.ArgumentException("wrong wiegand26 length", "wiegand26");

            var signalid = new ObjectParameter("signalid", typeof(int));
            writewiegand26signal((short)devicetechid, controllerserial, keybinarydata1_device, wiegand26, signaltime, responsetime, chipreadmeandt, chipreadstandarddev, discardedbits, rawwieganddata, signalid);
            return Convert.ToInt32(signalid.Value);
        }
        public int writefullrfidsignal(DeviceTechId devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, byte[] fullrfid, DateTime requesttime, DateTime responsetime, float chipreadmeandt, float chipreadstandarddev, byte? discardedbits, byte[] rawwieganddata)
        {
            var signalid = new ObjectParameter("signalid", typeof(int));
            writefullrfidsignal((short)devicetechid, controllerserial, keybinarydata1_device, fullrfid, requesttime, responsetime, chipreadmeandt, chipreadstandarddev, discardedbits, rawwieganddata, signalid);
            return Convert.ToInt32(signalid.Value);
        }
        public int writevissignal(DeviceTechId devicetechid, byte[] controllerserial, byte[] keybinarydata1_device, uint viscode, DateTime requesttime, DateTime responsetime)
        {
            var signalid = new ObjectParameter("signalid", typeof(int));
            // Like writevisaccess, this uses the bigint variant so the whole uint range is kept.
            writevissignal_bigint((short)devicetechid, controllerserial, keybinarydata1_device, viscode, requesttime, responsetime, signalid);
            return Convert.ToInt32(signalid.Value);
        }

        public (int? authenticationid, int? dooropening) writenfcaccess(int authentdeviceid, int personid, bool accepted, DateTime? requesttime, DateTime? responsetime)
        {
            var authenticationid = new ObjectParameter("authenticationid", typeof(int));
            var dooropeningid = new ObjectParameter("dooropeningid", typeof(int));
            writenfcaccess(authentdeviceid, personid, accepted, requesttime, responsetime, authenticationid, dooropeningid);
            return (IntFromParam(authenticationid), IntFromParam(dooropeningid));
        }

        /// <summary>
        /// Always registers the device as DeviceTechId.NFC; the procedure either creates the device
        /// or updates the one matching keybinarydata1, and the resulting id comes back, or null.
        /// </summary>
        public int? createorupdatenfcauthentdevice(byte[] keybinarydata1, string name, int? controllerid, int? toareaid)
        {
            var authentdeviceid = new ObjectParameter("authentdeviceid", typeof(int));
            createorupdateauthentdevice((short)DeviceTechId.NFC, keybinarydata1, name, controllerid, toareaid, authentdeviceid);
            return IntFromParam(authentdeviceid);
        }

        public void deletepresence(int? deletedbypersonid, int? authenticationid, WorkTimeChangeType changetype)
        {
            // The wtcid output is supplied only because the procedure needs it; its value is
            // discarded.
            deletepresence(deletedbypersonid, authenticationid, (short)changetype, new ObjectParameter("wtcid", typeof(int)));
        }

        public double vacationlength_days(int? persondutyid, DateTime? datefrom, DateTime? dateto, decimal? timefrom, decimal? timeto)
        {
            // Needs the table function to return exactly one row; a null length throws when .Value
            // is read.
            return vacationlengthtab(persondutyid, datefrom, dateto, timefrom, timeto).Single().Value;
        }

        public double vacationlength_hours(int? persondutyid, DateTime? datefrom, DateTime? dateto, decimal? timefrom, decimal? timeto)
        {
            // Same contract as vacationlength_days, but the length comes from the hours variant of
            // the table function.
            return vacationlengthtab_hours(persondutyid, datefrom, dateto, timefrom, timeto).Single().Value;
        }

        /// <summary>
        /// Returns this machine's settings row, checking three places in turn so that repeated
        /// calls within one context never add two rows for the same name.
        /// </summary>
        public computersetting GetMyComputerSettings()
        {
            // Local is checked first so that a row added by an earlier call and not yet saved is
            // found; querying the database alone would miss it.
            var mc = computersettings.Local.SingleOrDefault(cs => cs.computername == Environment.MachineName);
            if (mc == null)
            {
                mc = computersettings.SingleOrDefault(cs => cs.computername == Environment.MachineName);

                if (mc == null)
                {
                    // The new row gets default reader settings and an empty port. It is only added
                    // to the context, so nothing is stored until the caller calls SaveChanges.
                    mc = new computersetting { computername = Environment.MachineName, chipreadermode = ChipReaderMode.ClassicAllCOMPorts, chipreaderport = "" };
                    computersettings.Add(mc);
                }
            }
            return mc;
        }

        public int deletejobhistory(int daycountint)
        {
            var delcnt = new ObjectParameter("delcnt", typeof(int));
            deletejobhistory(daycountint, delcnt);
            // Returns the count reported by the procedure's delcnt output; the (int) cast requires
            // that output to be set.
            return (int)delcnt.Value;
        }

        public void BackupCurrentDatabase(string backupFile)
        {
            // BACKUP DATABASE cannot run inside a transaction, hence DoNotEnsureTransaction. The
            // database name is bracket-quoted with each ] doubled (e.g. a]b becomes [a]]b]), while
            // the file path goes in as a parameter. WITH INIT overwrites existing backup sets in
            // that file.
            Database.ExecuteSqlCommand(System.Data.Entity.TransactionalBehavior.DoNotEnsureTransaction,
                "backup database [" + Database.Connection.Database.Replace("]", "]]") + "] to disk = @p0 with init", backupFile);
        }

        public globalstringsindexer globalstring
        {
            get
            {
                if (_globalstringindexer == null)
                    _globalstringindexer = new globalstringsindexer(this);
                return _globalstringindexer;
            }
        }

        public globalteamindexer globalteam
        {
            get
            {
                if (_globalteamindexer == null)
                    _globalteamindexer = new globalteamindexer(this);
                return _globalteamindexer;
            }
        }

        public globalbitindexer globalbit
        {
            get
            {
                if (_globalbitindexer == null)
                    _globalbitindexer = new globalbitindexer(this);
                return _globalbitindexer;
            }
        }


        public globalintindexer globalint
        {
            get
            {
                if (_globalintindexer == null)
                    _globalintindexer = new globalintindexer(this);
                return _globalintindexer;
            }
        }

        public globalpersongroupindexer globalpersongroup
        {
            get
            {
                if (_globalpersongroupindexer == null)
                    _globalpersongroupindexer = new globalpersongroupindexer(this);
                return _globalpersongroupindexer;
            }
        }

        /// <summary>
        /// Gets the plain ADO.NET connection string out of the static entity connection string,
        /// following a named entry in configuration when there is one.
        /// </summary>
        public static string SqlConnectionString
        {
            get
            {
                var entityConnectionString = new EntityConnectionStringBuilder(GlobalConnectionString);
                // A non-empty Name means the entity string only refers to a configuration entry,
                // so the provider string must be read from that entry.
                if (entityConnectionString.Name != "")
                {
                    var getConnSettings = ConfigurationManager.ConnectionStrings[entityConnectionString.Name];
                    if (getConnSettings != null)
                    {
                        var entityBuilder = new EntityConnectionStringBuilder(getConnSettings.ConnectionString);
                        return entityBuilder.ProviderConnectionString;
                    }
                    // A named entry that is not in the configuration file gives null instead of
                    // throwing.
                    return null;
                }
                else
                {
                    return entityConnectionString.ProviderConnectionString;
                }
            }
            set
            {
                // The setter wraps the given provider string with the model's metadata resources
                // and the SqlClient provider, so the getter can later take it back out through
                // ProviderConnectionString.
                GlobalConnectionString = new EntityConnectionStringBuilder(@"metadata=res://*/CsbehereDataModel.csdl|res://*/CsbehereDataModel.ssdl|res://*/CsbehereDataModel.msl;provider=System.Data.SqlClient")
                {
                    ProviderConnectionString = value
                }.ConnectionString;
            }

        }
    }
}
