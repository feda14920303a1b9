/*
 * Serves the remote calls of a time-and-attendance and door-access service, from mobile and web
 * clients, terminals and admin tools. Most operations first resolve the caller with
 * GetLoggedInUserInfo and branch on NormalUser, SuperUser or Terminal. Ordinary users are matched
 * to a person row by their login nick, and each operation opens and disposes its own
 * CsbehereDbContext, so no database state lasts between calls. Door and controller operations talk
 * to hardware through LantavexCommunication, record the attempt through AuthenticationMethods, and
 * turn hardware or validation errors into typed FaultExceptions. Presence and vacation edits go
 * through shared helpers that check duties, ownership and overlaps before committing.
 */
using CSBeHereEFModel;
using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Configuration;
using static CSBeHereEFModel.CsbehereDbContext;
using System.Net;
using Lantavex.Base;
using System.Diagnostics;
using System.IO;
using System.Management;
using static IdentityProvider;
using System.ServiceModel.Channels;
using static brironex.Licensing.Licence;
using MilaLio.Utils;
using brironex.Scheduling.Tasks;
using System.ServiceModel.Web;
using MilaLio.Data;
using MilaLio;
using csbeheresrv.OfflineAuthorization;
using CommunityToolkit.Mvvm.Messaging;
using Csbehere.Utils;
using brironex.Scheduling;
using csbeheresrv.Licensing;

namespace brironex
{
    /// <summary>
    /// The class has no fields, so every operation depends only on its arguments, the caller
    /// identity from IdentityProvider, the database and static singletons such as Licence and
    /// NetworkSimulation.
    /// </summary>
    public class CSBeHereAccess : ICSBeHereAccess, ICSBeHereBaseAccess, ICSBeHereJSONAccess
    {
        /// <summary>
        /// Contract operation with no body; calling it does nothing and returns at once.
        /// </summary>
        public void DoWork() { }

        /// <summary>
        /// Gives the caller's latest non-deleted authentication, with its area, activity and icon.
        /// Callers who are not ordinary users get four nulls.
        /// </summary>
        public void GetLastOperation(out DateTime? time, out string area, out string activity, out string activitysvgicon)
        {
            
            // The switch has to assign every out parameter on each branch that does not throw,
            // which is why the SuperUser and Terminal branches set all four to null.
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        // The Include calls load area and activity in the same query, so the
                        // null-conditional reads below need no second round trip. Rows with
                        // deletedwtcid set are skipped, and the newest requesttime wins.
                        authentication ad = dd.authentications.Include(a => a.area).Include(a => a.activity).Where(a => a.deletedwtcid == null && a.person.nick == nuinf.loggedinnick).OrderByDescending(a => a.requesttime).FirstOrDefault();
                        // The time is returned as UTC. If the person has no authentication at all,
                        // ad is null and every output becomes null.
                        time = ad?.requesttime.ToUniversalTime();
                        area = ad?.area?.name;
                        activity = ad?.activity?.name;
                        // The SVG bytes are sent as a Base64 string. An activity without an image
                        // gives null instead of an empty string.
                        activitysvgicon = ad?.activity?.svgimage == null ? null : Convert.ToBase64String(ad?.activity?.svgimage);
                    }
                    break;
                case SuperUser su:
                    time = null;
                    area = null;
                    activity = null;
                    activitysvgicon = null;
                    break;
                case Terminal ter:
                    time = null;
                    area = null;
                    activity = null;
                    activitysvgicon = null;
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Returns the plain ADO.NET connection string that sits inside the Entity Framework
        /// connection string. The licence check runs first, so an invalid licence ends the call
        /// with a licensing fault.
        /// </summary>
        public string GetSqlConnectionString()
        {
            CheckLicence();
            EntityConnectionStringBuilder entityConnectionStringBuilder = new EntityConnectionStringBuilder(CsbehereDbContext.GlobalConnectionString);
            // An entity string that holds its provider string inline has an empty Name. One
            // written as "name=X" points to an entry in the application configuration, which is
            // looked up and unwrapped in the else branch.
            if (entityConnectionStringBuilder.Name == "")
                return entityConnectionStringBuilder.ProviderConnectionString;
            else
            {
                // The indexer returns null when no configuration entry has that name, and reading
                // ConnectionString then throws. A missing entry therefore surfaces as an
                // exception, not as an empty result.
                EntityConnectionStringBuilder inner = new EntityConnectionStringBuilder(ConfigurationManager.ConnectionStrings[entityConnectionStringBuilder.Name].ConnectionString);
                return inner.ProviderConnectionString;
            }
        }

        /// <summary>
        /// Returns quietly while the licence is valid. Otherwise it always throws a FaultException
        /// carrying a CsBeHereLicensingFault, so no caller goes on past it.
        /// </summary>
        private static void CheckLicence()
        {
            if (!Licence.IsValid)
            {
                CsBeHereLicensingFault fault;
                using (CsbehereDbContext dd = new CsbehereDbContext())
                {
                    // Single expects exactly one row in csbehereglobals. An empty table or several
                    // rows throw before any licensing fault is built.
                    var x = dd.csbehereglobals.Single();
                    fault = new CsBeHereLicensingFault("")
                    {
                        CustomerID = x.cid,
                        LicenceID = x.lid,
                    };
                }
                // The state picks the localized message shown to the client. The same text is also
                // used as the fault reason.
                switch (brironex.Licensing.Licence.State)
                {
                    case LicenceState.Corrupted:
                        fault.Message = "Soubor licence je poškozený.";
                        break;
                    case LicenceState.Expired:
                        fault.Message = "Platnost licence vypršela.";
                        break;
                    case LicenceState.NeverActivated:
                        fault.Message = "Licence není aktivována.";
                        break;
                    case LicenceState.Unknown:
                        fault.Message = "Nepodařilo se navázat spojení s licenčním serverem a zálohu souboru se nepodařilo nálézt.";
                        break;
                    case LicenceState.Present:
                        break;
                    default:
                        break;
                }
                throw new FaultException<CsBeHereLicensingFault>(fault, fault.Message);
            }
        }

        /// <summary>
        /// Lets an ordinary user try to pass a software-type authentication device. Every attempt,
        /// granted or refused, is written to the log. SuperUser and Terminal callers get false and
        /// nothing is recorded.
        /// </summary>
        public bool TryPassSWDevice(int authentdeviceid, AuthType authtype)
        {
            // The time is taken before any lookup, so the logged record separates when the request
            // came in from when the decision was made.
            var opentime = DateTime.Now;
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    bool passed = false;
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        // Single throws when the id is unknown. A device of another technology is
                        // rejected before any access check or log entry.
                        var ad = dd.authentdevices.Single(ad1 =>ad1.authentdeviceid == authentdeviceid);
                        if(ad.devicetechid != DeviceTechId.SW)
                            throw new ArgumentException("authentdevice is not a SW device!");
                        person curruser = dd.persons.Single(p => p.nick == nuinf.loggedinnick);
                        // Whether the person may pass at this moment is decided by the database
                        // function canaccessnow. A refusal is still written below, with passed set
                        // to false.
                        passed = dd.canaccessnow(authentdeviceid, curruser.personid);
                        AuthenticationMethods.WriteSWAccessAndNotify(dd, authentdeviceid, authtype, curruser.personid,
                                            opentime, DateTime.Now, passed, true, true);
                    }
                    return passed;
                case SuperUser su:
                    return false;
                case Terminal ter:
                    return false;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Lists the software devices the caller may open from the mobile app. It is empty unless
        /// at least one of the person's roles has swaccess_mobile.
        /// </summary>
        public List<SWDevice> GetSWDevices()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        var person = dd.persons.Single(p => p.nick == nuinf.loggedinnick);
                        // The projection runs as a single SQL query. areacolor is read through the
                        // device's toarea navigation inside that query.
                        if (person.person_allroles.Any(par => par.swaccess_mobile))//jen v tomto pripade se vrati seznam devices user muze otevrit
                            return dd.personswdevices.Where(psd => psd.personid == person.personid)
                                    .Select(psd => new SWDevice
                                    {
                                        name = psd.authentdevice.name,
                                        authentdeviceid = psd.authentdevice.authentdeviceid,
                                        areaid = psd.authentdevice.toareaid,
                                        areacolor = psd.authentdevice.toarea.color,
                                    }).ToList();
                        else
                            return new List<SWDevice>() { };
                    }
                case SuperUser su:
                    return new List<SWDevice>();
                case Terminal ter:
                    return new List<SWDevice>();
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Returns two balances for the current month: previousdays covers the first of the month
        /// through yesterday, and today covers only today's presence.
        /// </summary>
        public void GetBilance(out TimeSpan previousdays, out TimeSpan today)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        int personid = dd.persons.Single(p => p.nick == nuinf.loggedinnick).personid;
                        // For example, on 15 March the balance is computed from 1 March through 14
                        // March, and today's time is left to the next statement.
                        previousdays = PresenceUtils.computepersonbalance(dd, DateTimeExtensions.StartOfMonth(DateTime.Today), DateTime.Today.AddDays(-1d), personid);
                        // The presence computer runs over the half-open day [today, tomorrow) for
                        // this one person. The combined result can hold several entries, each with
                        // its own presence list.
                        var curprescombined = PresenceUtils.computecombinedpresence(new PresenceComputer(dd, DateTime.Today, DateTime.Today.AddDays(1d), new int[] { personid }));
                        // Each presence item reports its length for today's date, and all lengths
                        // from all combined entries are summed into one TimeSpan.
                        today = curprescombined.Sum(p => p.presence.Sum(p2 => p2.getlength(DateTime.Today)));
                    }
                    break;
                case SuperUser su:
                    previousdays = TimeSpan.Zero;
                    today = TimeSpan.Zero;
                    break;
                case Terminal ter:
                    previousdays = TimeSpan.Zero;
                    today = TimeSpan.Zero;
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Gives the caller's IP address from the WCF remote endpoint property of the current
        /// message. It returns null when the transport provides no such property.
        /// </summary>
        public IPAddress GetIpAddress()
        {
            if (OperationContext.Current.IncomingMessageProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                if (OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] is RemoteEndpointMessageProperty remprop)
                    return IPAddress.Parse(remprop.Address);
            }
            return null;
        }

        /// <summary>
        /// Opens the door of a controller identified by its serial-number bytes, after checking
        /// that the caller may do so. It returns the open time actually used, in the same units as
        /// timeout.
        /// </summary>
        public ushort OpenLantavexDoor(byte[] controllerbytes, ushort timeout)
        {
            int controllerid;
            DateTime opentime = DateTime.Now;
            using (var dd = new CsbehereDbContext())
            {
                // The serial bytes are compared in the database query. An unknown controller
                // throws before any permission check or logging.
                var id = dd.controllers.SingleOrDefault(c => c.serialnr == controllerbytes)?.controllerid;
                if (id == null)
                    throw new InvalidOperationException("controller not found");
                controllerid = id.Value;
            }
            int? personid;
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        personid = dd.persons.Single(p => p.nick == nuinf.loggedinnick).personid;
                        // Access needs at least one of the person's roles to have a rolecontroller
                        // entry for this controller with canOpenDoor set. Otherwise an
                        // AccessDeniedFault is thrown and no door command is sent.
                        if(!dd.person_allroles.Any(r => r.personid == personid && r.role.rolecontrollers.Any(rc => rc.canOpenDoor && rc.controllerid == controllerid)))
                        {
                            throw new FaultException<AccessDeniedFault>(new AccessDeniedFault(), "Access denied: person does not have any role allowing remote control of this unit");
                        }
                        // A timeout of 0 means "use the default". The person's favourite for this
                        // controller supplies openTime, and 2000 is used when there is none.
                        // Example: a favourite with openTime 3500 gives 3500, and no favourite
                        // gives 2000.
                        if (timeout == 0)
                        {
                            var tout = dd.personcontrollerfavourites.SingleOrDefault(p => p.personid == personid && p.controllerid == controllerid)?.openTime;
                            timeout = (ushort?)tout ?? 2000;
                        }
                    }
                    break;
                case SuperUser su:
                    // A superuser has no person row, so the access log entry is written with a
                    // null person id.
                    personid = null;
                    if (timeout == 0)
                    {
                        timeout = 2000; //v techto pripadech to prece nemam od koho nacitat!
                    }
                    break;
                default:
                    // Terminals and any other caller type land here, so an anonymous terminal can
                    // never open a door this way.
                    throw new FaultException<InvalidUserFault>(new InvalidUserFault(), $"Unsupported logged in user type {GetLoggedInUserInfo()}");
            }

            // startaccess is taken after the permission checks and just before the hardware call,
            // so the log can tell the decision phase from the actual opening.
            DateTime startaccess = DateTime.Now;
            bool success = true;
            try
            {
                LantavexCommunication.OpenDoor(controllerbytes, timeout);
            }
            catch (ControllerNotConnectedException cncex)
            {
                // A controller that is not connected gets the fault code "NCY", so clients can
                // tell it apart from other communication errors, which get a plain
                // ControllerCommunicationFault.
                throw new FaultException<ControllerCommunicationFault>(new ControllerCommunicationFault(cncex, controllerbytes, @"OpenDoor"), cncex.Message, new FaultCode("NCY"));//exc., controllerSerialNumber, asOperation
            }
            catch (Exception e)
            {
                throw new FaultException<ControllerCommunicationFault>(new ControllerCommunicationFault(e, controllerbytes, @"OpenDoor"), e.Message);//exc., controllerSerialNumber, asOperation
            }
            // The log entry is written only after OpenDoor returned. When the hardware call
            // throws, the method leaves through the fault and nothing is logged.
            using (var dd = new CsbehereDbContext())
            {
                AuthenticationMethods.WriteSWDoorOpenAndNotify(dd, controllerid, personid, opentime, startaccess, success, true, true);
            }
            return timeout;
        }


        /// <summary>
        /// Reads the controller's public data block as raw bytes. Any communication error becomes a
        /// ControllerCommunicationFault tagged with the operation name.
        /// </summary>
        public byte[] GetPublicData(byte[] controller)
        {
            try
            {
                return LantavexCommunication.GetPublicDataBytes(controller);
            }
            catch (Exception e)
            {
                throw new FaultException<ControllerCommunicationFault>(new ControllerCommunicationFault(e, controller, @"GetPublicData"), e.Message);//exc., controllerSerialNumber, asOperation
            }
        }
        /// <summary>
        /// Writes raw bytes to the controller's public data block, with the same error mapping as
        /// GetPublicData.
        /// </summary>
        public void SetPublicData(byte[] controller, byte[] pubData)
        {
            try
            {
                LantavexCommunication.SetPublicDataBytes(controller, pubData);
            }
            catch (Exception e)
            {
                throw new FaultException<ControllerCommunicationFault>(new ControllerCommunicationFault(e, controller, @"SetPublicData"), e.Message);//exc., controllerSerialNumber, asOperation
            }
        }

        /// <summary>
        /// Returns the expiry date held by the static licence. No licence check is made, so this
        /// works even when the licence is not valid.
        /// </summary>
        public DateTime? LicenseValidTo() { return Licence.ValidTo; }

        public void RefreshLicence()
        {
            brironex.Licensing.Licence.Refresh();
        }

        /// <summary>
        /// Returns the add-in list of the static licence object as it is, with no copy taken.
        /// </summary>
        public List<string> GetAddins()
        {
            return Licence.Addins;
        }

        /// <summary>
        /// Turns a database controller id into live ControllerInfo. It throws ApplicationException
        /// when the id is unknown or the controller cannot be reached even after retries. The two
        /// offline-authorization operations below use it.
        /// </summary>
        private ControllerInfo GetControllerInfo(int controllerid)
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                var dbc = ctx.controllers.Find(controllerid);
                if (dbc == null)
                    throw new ApplicationException(string.Format("The controller {0} is unknown.", controllerid));
                ControllerInfo ci;
                if (!LantavexCommunication.TryGetControllerInfo_WithRetry(dbc.serialnr, out ci))
                    throw new ApplicationException(string.Format("Controller {0}, {1} not found?!", controllerid, BitConverter.ToString(dbc.serialnr)));
                return ci;
            }
        }

        /// <summary>
        /// Pushes offline authorization data to a controller. When onlyifdifferent is set, an
        /// upload that is not needed is reported as NotNecessary, and true from the synchronizer
        /// maps to Uploaded.
        /// </summary>
        public ArduinoUploadResult UploadOfflineAuthorization(int controllerid, bool onlyifdifferent)
        {
            try
            {
                return Authorizations.ForControllerSynchronized(GetControllerInfo(controllerid), onlyifdifferent)? ArduinoUploadResult.Uploaded: ArduinoUploadResult.NotNecessary;
            }
            catch (Exception e)
            {
                // Lookup errors from GetControllerInfo and upload errors both end up here,
                // reported as a ControllerOfflineAuthorizationFault that carries the controller
                // id.
                throw new FaultException<ControllerOfflineAuthorizationFault>(new ControllerOfflineAuthorizationFault(controllerid), e.Message);
            }
        }

        /// <summary>
        /// Pulls the authentication logs stored on the controller into the database, with the same
        /// controller lookup and fault mapping as the upload.
        /// </summary>
        public void DownloadAuthLogsFromDevice(int controllerid)
        {
            try
            {
                Authorizations.FromControllerSynchronized(GetControllerInfo(controllerid));
            }
            catch (Exception e)
            {
                throw new FaultException<ControllerOfflineAuthorizationFault>(new ControllerOfflineAuthorizationFault(controllerid), e.Message);
            }
        }

        /// <summary>
        /// Returns a snapshot of every controller the communication layer currently knows, turned
        /// into an array.
        /// </summary>
        public ControllerInfo[] GetConnectedControllers()
        {
            return LantavexCommunication.GetAllControllersInfos().ToArray();
        }

        /// <summary>
        /// Starts the external DbRestorer program to restore the database from a backup file. Only
        /// ordinary users may call it, and their person id is passed on to the restorer.
        /// </summary>
        public void RestoreDB(string backupPath, int position = 1)//position je pro disky s vic zalohama...
        {
            var loggedinuser = IdentityProvider.GetLoggedInUserInfo();
            if (!(loggedinuser is NormalUser loggedinnormaluser))
                throw new Exception("function not available for nonstandard users!");

            string dbrestorerexe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Restorer", "DbRestorer.exe");
            if (!File.Exists(dbrestorerexe))
                throw new Exception("Nelze obnovit DB, nebyla nalezena aplikace pro obnovení " + dbrestorerexe);

            // The backup path is wrapped in double quotes on the command line below, so a path
            // that itself holds a quote is rejected instead of being spliced into the arguments.
            if (backupPath != null && backupPath.Contains("\""))
                throw new ArgumentException("invalid backup path", nameof(backupPath));

            using (var dd = new CsbehereDbContext())
            {
                int userid = dd.persons.Single(pers => pers.nick == loggedinnormaluser.loggedinnick).personid;
                // Quotes in the connection string are doubled so that the whole string stays one
                // quoted argument. The arguments are, in order: service name, connection string,
                // backup path, backup position and user id.
                string restorerargs = $@"-restore ""{CSBeHereService.Instance.ServiceName}"" ""{CsbehereDbContext.SqlConnectionString.Replace("\"", "\"\"")}"" ""{backupPath}"" {position} {userid}";
                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    //winform app - vypada to, ze musi start cmd.exe a tam spustit winapp, jinak se to vypne pri vypinani csBeHere.exe (taskmonagera)
                    Arguments = $@"/C start ""dbrestorer"" ""{dbrestorerexe}"" {restorerargs}",
                    CreateNoWindow = true
                };
                // No cmd.exe under Mono: the restorer runs directly and the call waits for it.
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    psi.FileName = dbrestorerexe;
                    psi.Arguments = restorerargs;
                }

                Process process = new Process { StartInfo = psi };
                if (!process.Start())
                    throw new Exception("could not start cmd.exe!");
                // WaitForExit with int.MaxValue waits about 24.8 days, so in practice the call
                // blocks until the launched process ends.
                if (!process.WaitForExit(int.MaxValue))
                    throw new Exception("cmd.exe did not exit!");
                // A non-zero exit code is taken to mean that the launch failed. What the restorer
                // does afterwards is not reported back to this call.
                if (process.ExitCode != 0)
                    throw new Exception("cmd.exe could not launch DbRestorer!");
            }
        }

        /// <summary>
        /// Runs a backup through DBUtils on the current SQL connection string. The backup location
        /// and info text it returns are thrown away.
        /// </summary>
        public void BackupDB()
        { DBUtils.BackupDB(CsbehereDbContext.SqlConnectionString, out string backup, out string info); }

        /// <summary>
        /// Lists the backups of the current database. msdb records are read first, then each file's
        /// headers are read from the file itself. A file that cannot be read shows up as one
        /// faulted entry instead of failing the whole call.
        /// </summary>
        public DbBackupInfo[] GetAllBackups()
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                // msdb keeps backup history per media family. The EXISTS clause keeps only files
                // that hold at least one backup set of the database this connection is using.
                string[] paths = ctx.Database.SqlQuery<string>(
                                    @"select physical_device_name from msdb.dbo.backupmediafamily m where exists
                                        (select * from msdb.dbo.backupset s where s.media_set_id = m.media_set_id and s.database_name = DB_NAME())").ToArray();
                List<DbBackupInfo> res = new List<DbBackupInfo>();
                foreach (string file in paths)
                {
                    IEnumerable<DbBackupInfo> resok;
                    try
                    {
                        // RESTORE HEADERONLY returns one row per backup set in the file. Rows for
                        // other databases are dropped, and each kept row is stamped with the file
                        // path. ToList runs the query here, inside the try.
                        resok = ctx.Database.SqlQuery<DbBackupInfo>(@"RESTORE HEADERONLY FROM DISK = @p0 WITH NOUNLOAD", file)
                            .Where(bi => bi.DatabaseName == ctx.Database.Connection.Database) //tyhle ignoruju!
                            .Select(bi => { bi.FullPath = file; return bi; })
                            .ToList();
                    }
                    catch (Exception e)
                    {
                        // When the file is missing or unreadable, the error text goes into
                        // BackupDescription and the entry is marked IsFaulted, and the loop goes
                        // on to the next file.
                        res.Add(new DbBackupInfo
                        {
                            FullPath = file,
                            BackupDescription = e.Message,
                            IsFaulted = true
                        });
                        continue;
                    }
                    res.AddRange(resok);
                }
                return res.ToArray();
            }
        }

        /// <summary>
        /// Returns the settings of the process-wide network simulation singleton, which
        /// SimulateNetworkConditions changes.
        /// </summary>
        public SimulationSettings GetSimulatedNetworkConditions()
        {
            return Scheduling.NetworkSimulation.Instance.CurrentSettings;
        }

        public void SimulateNetworkConditions(SimulationSettings settings)
        {
            Scheduling.NetworkSimulation.Instance.SetSimulationMode(settings);
        }

        /// <summary>
        /// Passes through to the static licence for the customer properties stored with it.
        /// </summary>
        public LicenceClientProperties GetLicenceProperties()
        {
            return brironex.Licensing.Licence.GetLicenceProperties();
        }

        /// <summary>
        /// Both strings are wrapped into one LicenceClientProperties and handed to the licence,
        /// which keeps them.
        /// </summary>
        public void SetLicenceProperties(string customerExternalID, string customerNote)
        {
            brironex.Licensing.Licence.SetLicenceProperties(new LicenceClientProperties(customerExternalID, customerNote));
        }

        /// <summary>
        /// Checks a terminal button press made with a given person key and logs it. It does not
        /// look at the logged-in caller, and the id of the new authentication record is returned
        /// through the out parameter.
        /// </summary>
        public bool TryPassTerminalButton(int terminalbuttonid, int personkeyid, out int authenticationid)
        {
            DateTime opentime = DateTime.Now;
            using (CsbehereDbContext dd = new CsbehereDbContext())
            {
                var pk = dd.personkeys.Single(pk1 => pk1.personkeyid == personkeyid);
                bool passed;
                // A key with no person assigned is always refused, but the attempt is still logged
                // below.
                if (!pk.personid.HasValue)
                    passed = false;
                else
                    passed = dd.canaccessnow_terminal(terminalbuttonid, pk.personid.Value);
                // The write helper returns the new authentication entity, and its generated id is
                // what the caller receives.
                var xxx = AuthenticationMethods.WriteTerminalAccessAndNotify(dd, terminalbuttonid, personkeyid, opentime, DateTime.Now, passed, true);
                authenticationid = xxx.authenticationid;
                return passed;
            }
        }
        /// <summary>
        /// Lists the doors the caller may open from the app. For ordinary users the content depends
        /// on the person's appdooropenmode; superusers get every controller with a 2000 open time;
        /// terminals are refused.
        /// </summary>
        public DoorInfo[] GetOpenableDoors()
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                switch (GetLoggedInUserInfo())
                {
                    case NormalUser nuinf:
                        var person = ctx.persons.Single(p => p.nick == nuinf.loggedinnick);
                        // Controllers are limited to those that a role of the person may open,
                        // sorted by name, and each is paired with the person's favourite for it,
                        // or null. Nothing runs until a branch below calls ToArray.
                        var sqc = ctx.controllers
                            .Where(c => ctx.person_allroles.Any(r => r.personid == person.personid && r.role.rolecontrollers.Any(rc => rc.canOpenDoor && rc.controllerid == c.controllerid)))
                            .OrderBy(c => c.name)
                            .Select(c => new { c, pcf = c.personcontrollerfavourites.FirstOrDefault(pcf => pcf.personid == person.personid) });
                        switch (person.appdooropenmode)
                        {
                            // Every openable controller is listed. A favourite supplies open time
                            // and colour; without one the person's mobileappdooropentime is used
                            // and the colour stays null.
                            case AppDoorOpenMode.AllAvailableAlphabetically:
                                return sqc.Select(c => new DoorInfo
                                {
                                    controllerid = c.c.controllerid,
                                    name = c.c.name,
                                    opentime = c.pcf == null ? (person.mobileappdooropentime) : (c.pcf.openTime),
                                    color = c.pcf == null ? null : c.pcf.color
                                }).ToArray();
                            case AppDoorOpenMode.ManualListOnly:
                                // Only controllers that have a favourite are listed, and the order
                                // is still by name, not by favourite priority.
                                return sqc.Where(ci => ci.pcf != null).Select(c => new DoorInfo
                                {
                                    controllerid = c.c.controllerid,
                                    name = c.c.name,
                                    opentime = c.pcf.openTime,
                                    color = c.pcf.color
                                }).ToArray();
                            default:
                                throw new InvalidOperationException("AppDoorOpenMode unsupported");
                        }
                    case SuperUser su:
                        return ctx.controllers.OrderBy(c => c.name).Select(c => new DoorInfo { controllerid = c.controllerid, name = c.name, opentime = 2000 }).ToArray();
                    case Terminal ter:
                        throw new InvalidOperationException("Access denied: open door not supported from anonymous terminal");
                    default:
                        throw new Exception("Unsupported logged in user type");
                }
            }
        }

        /// <summary>
        /// Opens a controller by database id. It reuses OpenLantavexDoor with timeout 0, so the
        /// permission check, the favourite-or-2000 open time and the logging all come from there.
        /// </summary>
        public void OpenDoor(int controllerid)
        {
            using (CsbehereDbContext ctx = new CsbehereDbContext())
            {
                // Single throws for an unknown id before any door command is attempted.
                byte[] serialnr = ctx.controllers.Single(c => c.controllerid == controllerid).serialnr;
                OpenLantavexDoor(serialnr, 0);
            }
        }

        /// <summary>
        /// Lists Lantavex authentication devices the caller may pass from the app. At least one
        /// role must allow software door opening, otherwise the result is empty.
        /// </summary>
        public AuthDeviceInfo[] GetPassableAuthDevices()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        // Roles and their rolecontrollers are loaded eagerly because the filter
                        // below walks them on the in-memory person.
                        var person = dd.persons
                            .Include(par => par.person_allroles)
                            .Include(par => par.person_allroles.Select(pr => pr.role.rolecontrollers))
                            .Single(p => p.nick == nuinf.loggedinnick);
                        if(person.person_allroles.Any(pr => pr.swdooropening))
                        {
                            // Devices accessible to any of the person's roles are narrowed to
                            // Lantavex technology and to controllers that one of those roles may
                            // open.
                            var x = dd.GetAccessibleDevices(person.person_allroles.Select(par => par.roleid).ToArray())//z hlediska cas je asi lepsi pouzit raw sql coz ale znamena problem s units-of-work atp
                                    .Select(d => d.Key)
                                    .Where(d => d.devicetechid == DeviceTechId.Lantavex)
                                    .Where(d => person.person_allroles.Any(par => par.role.rolecontrollers.Any(rc => rc.controllerid == d.controllerid && rc.canOpenDoor)));//! Tohle vraci i nccess denied
                            switch (person.appauthdevlistmode)
                            {
                                case AppAuthDevListMode.AllAvailableAlphabetically:
                                    return x
                                        .OrderBy(ad => ad.name)
                                        .Select(ad => new AuthDeviceInfo
                                        {
                                            authentdeviceid = ad.authentdeviceid,
                                            name = ad.name,
                                            color = null,
                                            show = true,
                                            mobileappdooropentime = person.mobileappdooropentime
                                        }).ToArray();
                                case AppAuthDevListMode.ManualListOnly:
                                    // This is a left join of devices to the person's favourites. A
                                    // device with no favourite still appears, with pafd null, show
                                    // false and sort key int.MaxValue, so it comes after all
                                    // favourites. Example: favourites with priority 2 and 1 plus
                                    // one plain device come out as 1, 2, then the plain one.
                                    return x
                                        .GroupJoin(person.personauthdevfavourites, ad => ad.authentdeviceid, pafd => pafd.authentdeviceid,
                                            (ad, pafdg) => new {ad, pafdg})
                                        .SelectMany(a => a.pafdg.DefaultIfEmpty(), (a, pafd) => new {a, pafd})
                                        .OrderBy(a => a.pafd?.priority ?? int.MaxValue)//order musi byt az tady!!!
                                        .Select(a => new AuthDeviceInfo
                                        {
                                            authentdeviceid = a.a.ad.authentdeviceid,
                                            name = a.a.ad.name,
                                            color = a.pafd?.color,
                                            show = a.pafd != null,
                                            mobileappdooropentime = person.mobileappdooropentime
                                        }).ToArray();
                                default:
                                    throw new Exception("invalid appauthdevlistmode!");
                            }
                        }
                        else
                            return new AuthDeviceInfo[0];
                    }
                case SuperUser su:
                    return new AuthDeviceInfo[0];
                case Terminal ter:
                    throw new InvalidOperationException("Access denied: open door not supported from anonymous terminal");
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Lets an ordinary user pass a Lantavex authentication device from the mobile app. The
        /// door is opened only when access is granted, and the attempt is logged either way.
        /// </summary>
        public bool TryPassAuthDevice(int authentdeviceid)
        {
            DateTime opentime = DateTime.Now;
            using (CsbehereDbContext dd = new CsbehereDbContext())
            {
                var ad = dd.authentdevices.Single(d => d.authentdeviceid == authentdeviceid);
                // Only Lantavex devices with a controller can be opened here; anything else throws
                // ArgumentException before any log entry.
                if (ad.devicetechid != DeviceTechId.Lantavex)
                    throw new ArgumentException("not an lantavex device");
                var cid = ad.controllerid;
                if (cid == null)
                    throw new ArgumentException("no controller specified?!");
                switch (GetLoggedInUserInfo())
                {
                    case NormalUser nuinf:
                        var person = dd.persons.Single(p => p.nick == nuinf.loggedinnick);
                        // Two things are both required: the database function must grant access
                        // now, and some role of the person must allow software door opening.
                        bool passed = dd.canaccessnow(authentdeviceid, person.personid) && person.person_allroles.Any(pr => pr.swdooropening);
                        DateTime startaccess = DateTime.Now;
                        if (passed)
                        {
                            try
                            {
                                // The person's mobileappdooropentime is the open time, and the
                                // last byte of the device's keybinarydata1 goes with the extended
                                // open command.
                                LantavexCommunication.OpenDoorExt(ad.controller.serialnr, (ushort)person.mobileappdooropentime, ad.keybinarydata1.Last());
                            }
                            catch (Exception e)
                            {
                                // A hardware error leaves through this fault, so that attempt is
                                // not logged.
                                throw new FaultException<ControllerCommunicationFault>(new ControllerCommunicationFault(e, ad.controller.serialnr, @"OpenDoor"), e.Message);//exc., controllerSerialNumber, asOperation
                            }
                        }
                        // Refused attempts reach this point with passed false and are recorded as
                        // MobileApp authentications. startaccess still holds the time just before
                        // the possible door command.
                        AuthenticationMethods.WriteSWAccessAndNotify(dd, authentdeviceid, AuthType.MobileApp, person.personid,
                                                opentime, startaccess, passed, true, true);
                        return passed;
                    default:
                        throw new FaultException<InvalidUserFault>(new InvalidUserFault(), $"Unsupported logged in user type {GetLoggedInUserInfo()}");
                }
            }
        }

        /// <summary>
        /// Gives the time and activity of the caller's earliest effective authentication since
        /// midnight today. Both are null when there is none, and for non-ordinary callers.
        /// </summary>
        public void GetFirstActivityOfToday(out DateTime? starttime, out int? activityid)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        person curruser = dd.persons.Single(p => p.nick == nuinf.loggedinnick);
                        var x = dd.effauthentications
                            .Where(a => a.personid == curruser.personid && a.requesttime >= DateTime.Today)
                            .OrderBy(a => a.requesttime).FirstOrDefault();
                        starttime = x?.requesttime;
                        activityid = x?.activityid;
                    }
                    break;
                case SuperUser su:
                    starttime = null;
                    activityid = null;
                    break;
                case Terminal ter:
                    starttime = null;
                    activityid = null;
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Tells the caller whether the current web request uses the HTTP OPTIONS method. Outside a
        /// web operation context it returns false.
        /// </summary>
        public bool HandleHttpOptionsRequest()
        {
            // handles http options requests 
            if (WebOperationContext.Current != null && WebOperationContext.Current.IncomingRequest.Method == "OPTIONS")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the query of activities the caller may use: for ordinary users their assigned
        /// person_allactivities, for superusers and terminals every activity. The result is still
        /// tied to dbctx, so it has to be enumerated before the context is disposed.
        /// </summary>
        IQueryable<activity> allowedactivities(CsbehereDbContext dbctx)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    person curruser = dbctx.persons.Single(p => p.nick == nuinf.loggedinnick);
                    return dbctx.person_allactivities.Where(pa => pa.personid == curruser.personid).Select(pa => pa.activity);
                case SuperUser su:
                    return dbctx.activities;
                case Terminal ter:
                    return dbctx.activities;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        public ActivityInfo[] MobileAppActivities()
        {
            using (var dd = new CsbehereDbContext())
            {
                // Activities without an app order or without an icon are filtered out in SQL.
                // AsEnumerable switches to memory because Convert.ToBase64String cannot be
                // translated to SQL.
                return allowedactivities(dd).Where(a => a.appordering != null && a.svgimage != null)
                    .OrderBy(a => a.appordering.Value)
                    .AsEnumerable()
                    .Select(a => new ActivityInfo { activityid = a.activityid, caption = a.name, svgicon = Convert.ToBase64String(a.svgimage) })
                    .ToArray();
            }
        }
        /// <summary>
        /// Returns the caller's activity presence between two dates, with the distinct activities
        /// used and the intervals ordered by processed start. Callers other than ordinary users get
        /// the ActivityList exactly as its constructor leaves it.
        /// </summary>
        public ActivityList MyActivities(DateTime from, DateTime to)
        {
            ActivityList res = new ActivityList();
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (var dd = new CsbehereDbContext())
                    {
                        // The end is moved one day later so that `to` counts as a whole day.
                        // Example: from 1 March to 3 March is computed up to midnight starting 4
                        // March.
                        var prescombined = PresenceUtils.computecombinedpresence_all(new PresenceComputer(dd, from, to.AddDays(1d), new int[] { dd.persons.Single(p => p.nick == nuinf.loggedinnick).personid }));
                        // Intervals without an activity are left out of both the activity list and
                        // the presence list.
                        var ops = prescombined.SelectMany(p => p.presence).Where(p => p.activity != null);
                        var acts = ops.Select(p => p.activity).Distinct();//z hlediska linqu by mela stacit ToList, ale stuj - nelze udelat get:end
                        res.UsedActivities = acts.Select(a => new UsedActivity { activityid = a.activityid, caption = a.name, svgicon = a.svgimage == null ? null : Convert.ToBase64String(a.svgimage) }).ToArray();
                        // Each item carries both the raw and the processed bounds, along with
                        // vacation or holiday ids when those produced it.
                        res.Presence = ops.OrderBy(p => p.from).Select(p => new PresenceItem
                        {
                            activityid = p.activity.activityid,
                            rawfrom = p.rawfrom,
                            rawto = p.rawto,
                            processedfrom = p.from,
                            processedto = p.to,
                            vacationid = p.vacationid,
                            holidayid = p.holidayid,
                            note= p.note,
                            areaid = p.areaid
                        }).ToArray();
                    }
                    break;
                case SuperUser su:
                    // tady asi nema smysl aby se superuzivatel mohl podivat??!!
                    break;
                case Terminal ter:
                    break;
                default:
                    break;
            }
            return res;
        }

        /// <summary>
        /// Sums the caller's time per activity over the inclusive date range, with the same
        /// extension of `to` by one day as MyActivities.
        /// </summary>
        public ActivitySum[] MyActivitySums(DateTime from, DateTime to)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (var dd = new CsbehereDbContext())
                    {
                        var prescombined = PresenceUtils.computecombinedpresence_all(new PresenceComputer(dd, from, to.AddDays(1d), new int[] { dd.persons.Single(p => p.nick == nuinf.loggedinnick).personid }));
                        var ops = prescombined.SelectMany(p => p.presence).Where(p => p.activity != null);
                        // Grouping is by the activity object itself. Each item's length is
                        // measured against `from`, and the lengths in a group add up to sum.
                        return ops.GroupBy(p => p.activity).Select(g => new ActivitySum
                        {
                            activityid = g.Key.activityid,
                            caption = g.Key.name,
                            svgicon = g.Key.svgimage == null ? null : Convert.ToBase64String(g.Key.svgimage),
                            sum = g.Sum(p => p.getlength(from))
                        }).ToArray();
                    }
                case SuperUser su:
                    // tady asi nema smysl aby se superuzivatel mohl podivat??!!
                    return new ActivitySum[0];
                case Terminal ter:
                    break;
            }
            // Terminals, and any caller type the switch does not name, end with an empty array
            // here.
            return new ActivitySum[0];
        }

        /// <summary>
        /// Lists the allowed activities that may be used for pass presence, ordered by their normal
        /// ordering.
        /// </summary>
        public ActivityIdAndCaption[] AllowedPassActivities()
        {
            using (var dd = new CsbehereDbContext())
            {
                return allowedactivities(dd).Where(a => a.passpresence)
                    .OrderBy(a => a.normalordering)
                    .Select(a => new ActivityIdAndCaption { activityid = a.activityid, caption = a.name })
                    .ToArray();
            }
        }

        /// <summary>
        /// Lists the allowed activities that may be used for block presence, such as the ones the
        /// NewBlockPresence operations store, with the same ordering.
        /// </summary>
        public ActivityIdAndCaption[] AllowedBlockActivities()
        {
            using (var dd = new CsbehereDbContext())
            {
                return allowedactivities(dd).Where(a => a.blockpresence)
                    .OrderBy(a => a.normalordering)
                    .Select(a => new ActivityIdAndCaption { activityid = a.activityid, caption = a.name })
                    .ToArray();
            }
        }

        public ActivityInfo[] PassAppActivities()
        {
            using (CsbehereDbContext dd = new CsbehereDbContext())
            {
                // The type is IEnumerable, not IQueryable, so Where, OrderBy and Select below run
                // in memory on the loaded activities. That is also why Convert.ToBase64String
                // works without AsEnumerable.
                IEnumerable<activity> res;
                switch (GetLoggedInUserInfo())
                {
                    case NormalUser nuinf:
                        person curruser = dd.persons.Single(p => p.nick == nuinf.loggedinnick);
                        res = dd.person_allactivities.Where(pa => pa.personid == curruser.personid).Select(pa => pa.activity);
                        break;
                    case SuperUser su:
                        res = dd.activities;
                        break;
                    case Terminal ter:
                        res = dd.activities;
                        break;
                    default:
                        throw new Exception("Unsupported logged in user type");
                }
                return res.Where(a => a.passpresence)
                        .OrderBy(a => a.name)
                        .Select(a => new ActivityInfo { activityid = a.activityid, caption = a.name, svgicon = a.svgimage == null ? null : Convert.ToBase64String(a.svgimage) })
                        .ToArray();
            }
        }

        /// <summary>
        /// Returns the person's duties whose validity overlaps [datefrom, dateto]. A duty with no
        /// todate is open-ended, so only its start is checked.
        /// </summary>
        IEnumerable<personduty> getpersonduties(person curruser, DateTime datefrom, DateTime dateto)
        {
            return curruser.personduties.Where(pd => pd.fromdate <= dateto && (!pd.todate.HasValue || pd.todate >= datefrom));
        }

        /// <summary>
        /// Copies the block-presence fields onto a vacation entity. timefrom and timeto are
        /// fractions of a day: 0 is the start, 0.5 the middle and 1 the end.
        /// </summary>
        void internalsetblockpresence(vacation v, int activityid, DateTime datefrom, decimal timefrom, DateTime dateto, decimal timeto, string note)
        {
            v.activityid = activityid;
            v.datefrom = datefrom;
            v.dateto = dateto;
            v.timefrom = timefrom;
            v.timeto = timeto;
            v.note = note;
        }

        /// <summary>
        /// Creates a vacation for the caller and returns its new id, or throws VacationOverlapFault
        /// when it would overlap another of the person's vacations.
        /// </summary>
        int internalnewblockpresence(int activityid, DateTime datefrom, decimal timefrom, DateTime dateto, decimal timeto, string note)
        {
            using (CsbehereDbContext dd = new CsbehereDbContext())
            {
                switch (GetLoggedInUserInfo())
                {
                    case NormalUser loggedinnormaluser:
                        person curruser = dd.persons.Single(p => p.nick == loggedinnormaluser.loggedinnick);
                        vacation v = new vacation
                        {
                            createdat = DateTime.Now,
                            createdbyperson = curruser,
                            personduty = getpersonduties(curruser, datefrom, dateto).Single()
                        };
                        internalsetblockpresence(v, activityid, datefrom, timefrom, dateto, timeto, note);
                        dd.vacations.Add(v);
                        using (Lantavex.Entity.TransactionForNotifications transaction = dd.BeginTransaction())
                        {
                            // The record is saved inside the transaction first, so that
                            // VacationsOverlap can see it in the database. An overlap throws
                            // before Commit, and the transaction is disposed without being
                            // committed.
                            dd.SaveChanges();
                            if (curruser.VacationsOverlap(dd))
                            {
                                throw new FaultException<VacationOverlapFault>(new VacationOverlapFault(), @"Změny se nepodařilo uložit - nelze vložit překrývající se dovolené.");
                            }
                            else
                                transaction.Commit();
                        }
                        // vacationid is read after the using block has ended; the save has already
                        // filled in the generated key.
                        return v.vacationid;
                    default:
                        throw new ApplicationException("Unsupported logged in user type");
                }
            }
        }
        /// <summary>
        /// Loads a vacation only when it belongs, through its duty, to the logged-in ordinary user.
        /// For anyone else, or someone else's vacation, it returns false with vac set to null.
        /// </summary>
        bool TryGetMyVacation(CsbehereDbContext dbctx, int vacationid, out vacation vac)
        {
            var loggedinuser = GetLoggedInUserInfo();
            if (loggedinuser is NormalUser loggedinnormaluser)
            {
                vac = dbctx.vacations.SingleOrDefault(v => v.vacationid == vacationid && v.personduty.person.nick == loggedinnormaluser.loggedinnick);//vlastni
                return vac != null;
            }
            vac = null;
            return false;
        }
        /// <summary>
        /// Edits one of the caller's own vacations, using the same save-then-check overlap pattern
        /// as creation. A vacation of another person is rejected with ArgumentException.
        /// </summary>
        void internaleditmyblockpresence(int vacationid, int activityid, DateTime datefrom, decimal timefrom, DateTime dateto, decimal timeto, string note)
        {
            using (var dd = new CsbehereDbContext())
            {
                if (!TryGetMyVacation(dd, vacationid, out vacation vac))
                    throw new ArgumentException($"Vacation {vacationid} is not your vacation!");

                internalsetblockpresence(vac, activityid, datefrom, timefrom, dateto, timeto, note);
                using (Lantavex.Entity.TransactionForNotifications transaction = dd.BeginTransaction())
                {
                    dd.SaveChanges();
                    if (vac.personduty.person.VacationsOverlap(dd))
                    {
                        throw new FaultException<VacationOverlapFault>(new VacationOverlapFault(), @"Změny se nepodařilo uložit - nelze vložit překrývající se dovolené.");
                    }
                    else
                        transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Creates a block presence for the first half of one day, day fraction 0 to 0.5.
        /// </summary>
        public int NewBlockPresence_FirstHalfDay(int activityid, DateTime date, string note)
        {
            return internalnewblockpresence(activityid, date, 0, date, 0.5m, note);
        }

        /// <summary>
        /// Creates a block presence for the second half of one day, day fraction 0.5 to 1.
        /// </summary>
        public int NewBlockPresence_SecondHalfDay(int activityid, DateTime date, string note)
        {
            return internalnewblockpresence(activityid, date, 0.5m, date, 1m, note);
        }

        /// <summary>
        /// Creates a block presence covering whole days, from the start of fromdate (0) to the end
        /// of todate (1).
        /// </summary>
        public int NewBlockPresence_MoreDays(int activityid, DateTime fromdate, DateTime todate, string note)
        {
            return internalnewblockpresence(activityid, fromdate, 0, todate, 1, note);
        }

        /// <summary>
        /// Deletes one of the caller's own vacations. RemoveVacation gets the owner's person id,
        /// and no overlap check is needed.
        /// </summary>
        public void DeleteBlockPresence(int vacationid)
        {
            using (CsbehereDbContext dbctx = new CsbehereDbContext())
            {
                if (!TryGetMyVacation(dbctx, vacationid, out vacation vac))
                    throw new ArgumentException($"Vacation {vacationid} is not your vacation!");
                dbctx.RemoveVacation(vac, vac.personduty.personid);
                dbctx.SaveChanges();
            }
        }

        /// <summary>
        /// Common path for the pass-presence operations. It writes through the database function
        /// setpresence and returns the integer that function gives back.
        /// </summary>
        private int InternalSetPresence(WorkTimeChangeType changetype, int? activityid, DateTime fromdatetime, DateTime? todatetime, string note, int? areaid)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser loggedinnormaluser:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        var curruser = dbctx.persons.Single(p => p.nick == loggedinnormaluser.loggedinnick);
                        // An open-ended interval uses today as its end when searching for the
                        // matching duty.
                        DateTime to = todatetime.HasValue ? todatetime.GetValueOrDefault().Date : DateTime.Today;
                        return dbctx.setpresence(curruser.personid, curruser.personid,
                            getpersonduties(curruser, fromdatetime.Date, to).SingleOrDefault()?.persondutyid,
                            areaid, activityid, fromdatetime, todatetime, (short)changetype, note);
                    }
                default:
                    throw new ApplicationException("Unsupported logged in user type");
            }
        }

        public int NewPassPresence(int activityid, DateTime fromdatetime, DateTime? todatetime, string note, int? areaid)
        {
            return InternalSetPresence(WorkTimeChangeType.PassPresenceSet, activityid, fromdatetime, todatetime, note, areaid);
        }

        public int DeletePassPresence(DateTime fromdatetime, DateTime? todatetime)
        {
            return InternalSetPresence(WorkTimeChangeType.PassPresenceDelete, null, fromdatetime, todatetime, "", null);
        }

        /// <summary>
        /// Replaces a pass presence. The old interval is deleted first only when the new one does
        /// not fully cover it. Example: old 8:00–16:00 and new 9:00–16:00 deletes first; new
        /// 7:00–17:00 is simply written over the old one.
        /// </summary>
        public int EditPassPresence(DateTime oldfromdatetime, DateTime? oldtodatetime, int activityid, DateTime newfromdatetime, DateTime? newtodatetime, string note, int? areaid)
        {
            if (newfromdatetime > oldfromdatetime || (newtodatetime.HasValue && !oldtodatetime.HasValue) || (newtodatetime.HasValue && oldtodatetime.HasValue && newtodatetime.Value < oldtodatetime.Value))
                DeletePassPresence(oldfromdatetime, oldtodatetime);
            return NewPassPresence(activityid, newfromdatetime, newtodatetime, note, areaid);
        }

        /// <summary>
        /// Returns the details of a vacation. Ordinary users may read only their own; superusers
        /// and terminals may read any vacation.
        /// </summary>
        public VacationInfo VacationInfo(int vacationid)
        {
            using (CsbehereDbContext dbctx = new CsbehereDbContext())
            {
                // This Single throws for an id that does not exist. For an ordinary user the
                // entity is then loaded again through the ownership check, which replaces vac.
                var vac = dbctx.vacations.Single(v => v.vacationid == vacationid);
                if (GetLoggedInUserInfo() is NormalUser && !TryGetMyVacation(dbctx, vacationid, out vac))
                    throw new ArgumentException($"Vacation {vacationid} is not your vacation!");
                return new VacationInfo
                {
                    datefrom = vac.datefrom,
                    dateto = vac.dateto,
                    timefrom = vac.timefrom,
                    timeto = vac.timeto,
                    activityid = vac.activityid,
                    note= vac.note
                };
            }
        }
        public void EditBlockPresence_FirstHalfDay(int vacationid, int activityid, DateTime date, string note)
        {
            internaleditmyblockpresence(vacationid, activityid, date, 0, date, 0.5m, note);
        }

        public void EditBlockPresence_SecondHalfDay(int vacationid, int activityid, DateTime date, string note)
        {
            internaleditmyblockpresence(vacationid, activityid, date, 0.5m, date, 1m, note);
        }

        public void EditBlockPresence_MoreDays(int vacationid, int activityid, DateTime fromdate, DateTime todate, string note)
        {
            internaleditmyblockpresence(vacationid, activityid, fromdate, 0, todate, 1, note);
        }

        /// <summary>
        /// Shows each visible person's latest effective authentication: activity, its icon, start
        /// time and area, together with team and person group.
        /// </summary>
        public PersonState[] PersonStates()
        {
            using (CsbehereDbContext dbctx = new CsbehereDbContext())
            {
                IQueryable<person> pl;
                switch (GetLoggedInUserInfo())
                {
                    case NormalUser nuinf:
                        // An ordinary user sees only the persons listed for them in
                        // visiblepersons. The null check on nick stops a null login from matching
                        // master persons that have no nick.
                        pl = dbctx.visiblepersons.Where(vp => vp.masterperson.nick != null && vp.masterperson.nick == nuinf.loggedinnick).Select(vp => vp.relatedperson);
                        break;
                    case SuperUser su:
                        pl = dbctx.persons;
                        break;
                    case Terminal ter:
                        pl = dbctx.persons;
                        break;
                    default:
                        throw new Exception("Unsupported logged in user type");
                }

                // The projection runs in SQL. A person with no authentication gets null activity,
                // area and start time, because navigation through a missing row gives null in the
                // query.
                return pl
                    .Select(p => new { p, lastauth = p.effauthentications.OrderByDescending(a => a.requesttime).FirstOrDefault() })
                    .Select(p => new
                    {
                        p.p.firstname,
                        p.p.lastname,
                        p.p.teamid,
                        teamname = p.p.team.name,
                        activityname = p.lastauth.activity.name,
                        activityimage = p.lastauth.activity.svgimage,
                        activitystart = (DateTime?)p.lastauth.requesttime,
                        areaname = p.lastauth.area.name,
                        p.p.persongroupid,
                        persongroupname = p.p.persongroup.name
                    })
                    .AsEnumerable()
                    .Select(p => new PersonState
                    {
                        firstname = p.firstname,
                        lastname = p.lastname,
                        teamid = p.teamid,
                        teamname = p.teamname,
                        activitycaption = p.activityname,
                        activitysvgicon = p.activityimage == null ? null : Convert.ToBase64String(p.activityimage),
                        activitystart = p.activitystart,
                        area = p.areaname,
                        persongroupid = p.persongroupid,
                        persongroupname = p.persongroupname
                    })
                    .ToArray();
            }
        }

        /// <summary>
        /// Sets the password of the logged-in ordinary user. How it is stored is left to
        /// person.SetPassword, and the change is saved right away.
        /// </summary>
        public void SetPassword(string password)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        dd.persons.Single(p => p.nick == nuinf.loggedinnick).SetPassword(password);
                        dd.SaveChanges();
                        break;
                    }
                case SuperUser su:
                    throw new InvalidOperationException("superuser/terminal cannot set password!");
                case Terminal ter:
                    throw new InvalidOperationException("superuser/terminal cannot set password!");
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Reads the person's caneditownpresence flag. Superusers always get false, and terminals
        /// get an exception.
        /// </summary>
        public bool CanEditOwnPresence()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dd = new CsbehereDbContext())
                    {
                        return dd.persons.Single(p => p.nick == nuinf.loggedinnick).caneditownpresence;
                    }
                case SuperUser su:
                    return false;
                case Terminal ter:
                    throw new InvalidOperationException("terminal has nothing like own presence!");
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Never returns normally: it always throws an "outer exception" whose InnerException is
        /// the "inner exception".
        /// </summary>
        public bool SimulateFailure()
        {
            try
            {
                throw new Exception("inner exception");
            }
            catch (Exception e)
            {
                throw new Exception("outer exception", e);
            }
        }

        /// <summary>
        /// Lists all areas with their ids, sorted by name.
        /// </summary>
        public AreaAndCaption[] Areas()
        {
            using (CsbehereDbContext dbctx = new CsbehereDbContext())
            {
                return dbctx.areas.OrderBy(a => a.name).Select(a => new AreaAndCaption { areaid = a.areaid, caption = a.name }).ToArray();
            }
        }

        /// <summary>
        /// Gives the caller's overall balance and the date it is counted from. Superusers get two
        /// nulls, terminals an exception.
        /// </summary>
        public void GetTotalSaldo(out DateTime? startdate, out TimeSpan? totalsaldo)
        {
            int personid;
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        personid = dbctx.persons.Single(p => p.nick == nuinf.loggedinnick).personid;
                        break;
                    }
                case SuperUser su:
                    startdate = null;
                    totalsaldo = null;
                    return;
                case Terminal ter:
                    throw new InvalidOperationException("terminal has nothing like own presence!");
                default:
                    throw new Exception("Unsupported logged in user type");
            }
            (startdate, totalsaldo) = PresenceUtils.ComputeTotalSaldo(personid);
        }

        /// <summary>
        /// Creates or updates an NFC-tag authentication device. The caller needs the nfcmanagement
        /// permission, which all superusers have and ordinary users get through a role.
        /// </summary>
        public void RegisterNfcTagAuthentDevice(string nfcid_base64, string controllerid, string name, string toareaid)
        {
            if (!GetPermissions().nfcmanagement)
                throw new InvalidOperationException("not allowed to manage nfc devices!");

            var nfcid = Convert.FromBase64String(nfcid_base64);
            // An empty or null string means "no controller" or "no area". Any other value must
            // parse as an integer, or int.Parse throws.
            int? cid = string.IsNullOrEmpty(controllerid) ? null : (int?)int.Parse(controllerid);
            int? arid = string.IsNullOrEmpty(toareaid) ? null : (int?)int.Parse(toareaid);
            using (var dbctx = new CsbehereDbContext())
            {
                // A null id from the database function counts as failure and is reported as a
                // RegisterFault.
                var adid = dbctx.createorupdatenfcauthentdevice(nfcid, name, cid, arid);
                if (adid == null)
                    throw new FaultException<RegisterFault>(new RegisterFault(), @"nfc tag device creation failed");
            }
        }

        /// <summary>
        /// Checks a scanned NFC tag for the logged-in ordinary user, opens the linked controller's
        /// door if access is granted, and logs the attempt.
        /// </summary>
        public bool TryPassNfcTag(string nfcid_base64)
        {
            DateTime startofrequest = DateTime.Now;
            // The Base64 text is decoded before the user check, so malformed input throws
            // FormatException even for a caller who is not allowed.
            byte[] nfcid = Convert.FromBase64String(nfcid_base64);
            using (var dbctx = new CsbehereDbContext())
            {
                if (!(GetLoggedInUserInfo() is NormalUser nuinf))
                    throw new FaultException<InvalidUserFault>(new InvalidUserFault(), $"Unsupported logged in user type {GetLoggedInUserInfo()}");

                // The database function returns the person, the matched device and the serial of
                // the linked controller. corposchid is null when the tag has no controller.
                bool passed = dbctx.canaccessnow_nfc(nfcid, nuinf.loggedinnick, out int personid, out int authdevid, out byte[] corposchid);
                DateTime open = DateTime.Now;
                if (corposchid != null && passed)
                {
                    try
                    {
                        // Timeout 0 is handed straight to the communication layer here; it is not
                        // replaced by any favourite or default.
                        LantavexCommunication.OpenDoor(corposchid, 0);
                    }
                    catch (Exception e)
                    {
                        throw new FaultException<ControllerCommunicationFault>(new ControllerCommunicationFault(e, corposchid, @"OpenDoor"), e.Message);
                    }
                }
                // A refused tag, or one without a controller, is still logged. A door error has
                // already left through the fault above, so that attempt is not logged.
                AuthenticationMethods.WriteNfcAccessAndNotify(dbctx, authdevid, personid, startofrequest, open, passed, true, true);
                return passed;
            }
        }

        public UserPermissions GetPermissions()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        // The permission flag is worked out in SQL as whether any role of the
                        // person has nfctagmanagement.
                        var x = dbctx.persons.Where(p => p.nick == nuinf.loggedinnick).Select(p => new UserPermissions()
                        {
                            nfcmanagement = p.person_allroles.Any(par => par.role.nfctagmanagement)
                        }).Single();
                        return x;
                    }
                case SuperUser su:
                    return new UserPermissions() { nfcmanagement = true };
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Gives the caller's funded activity balances for the current calendar year, evaluated as
        /// of today. Superusers get an empty array.
        /// </summary>
        public FundedActivitySum[] GetFundedActivitySums()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        int personid = dbctx.persons.Single(p => p.nick == nuinf.loggedinnick).personid;
                        return new ActivityFundComputer(dbctx, DateTime.Today.FirstDayOfYear(), DateTime.Today.LastDayOfYear(), DateTime.Today, new int[] { personid })
                            .Compute().
                            Select(av => new FundedActivitySum(av))
                            .ToArray();
                    }
                case SuperUser su:
                    return new FundedActivitySum[0];
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Stores the language code as given, with no check of its value, on the ordinary user's
        /// person row.
        /// </summary>
        public void SetLanguage(string lng)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        dbctx.persons.Single(p => p.nick == nuinf.loggedinnick).selectedlanguage = lng;
                        dbctx.SaveChanges();
                    }
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Stores the default area, where null clears it. The id is not checked against the areas
        /// table here.
        /// </summary>
        public void SetDefaultArea(int? areaid)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        dbctx.persons.Single(p => p.nick == nuinf.loggedinnick).defaultareaid = areaid;
                        dbctx.SaveChanges();
                    }
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Reads the stored language code; superusers get null.
        /// </summary>
        public string GetLanguage()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        return dbctx.persons.Single(p => p.nick == nuinf.loggedinnick).selectedlanguage;
                    }
                case SuperUser su:
                    return null;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Reads the stored default area id; superusers get null.
        /// </summary>
        public int? GetDefaultArea()
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        return dbctx.persons.Single(p => p.nick == nuinf.loggedinnick).defaultareaid;
                    }
                case SuperUser su:
                    return null;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Replaces all of the caller's favourite controllers with the given list and switches the
        /// person to ManualListOnly. From then on GetOpenableDoors returns only these controllers.
        /// </summary>
        public void SetFavouriteControllers(PersonFavouriteController[] ctrls)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        person curr = dbctx.persons.Single(p => p.nick == nuinf.loggedinnick);
                        // The old favourites are deleted and saved before the new ones are added,
                        // so the database briefly holds none.
                        dbctx.personcontrollerfavourites.RemoveRange(curr.personcontrollerfavourites);
                        dbctx.SaveChanges();
                        curr.appdooropenmode = AppDoorOpenMode.ManualListOnly;
                        int priority = 0;
                        // Priorities follow the order of the array, starting at 1. Example: three
                        // entries get 1, 2 and 3. An empty array leaves no favourites, and in
                        // manual mode that means no doors are listed.
                        foreach (var c in ctrls)
                        {
                            curr.personcontrollerfavourites.Add(new personcontrollerfavourite
                            {
                                controllerid = c.controllerid,
                                openTime = c.opentime,
                                priority = ++priority,
                                color = c.color
                            });
                        }
                        dbctx.SaveChanges();
                    }
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }

        /// <summary>
        /// Replaces all of the caller's favourite authentication devices and switches the device
        /// list to ManualListOnly. Devices left out still appear in GetPassableAuthDevices, but
        /// with show set to false.
        /// </summary>
        public void SetFavouriteAuthentDevices(PersonFavouriteAuthentDevice[] ads)
        {
            switch (GetLoggedInUserInfo())
            {
                case NormalUser nuinf:
                    using (CsbehereDbContext dbctx = new CsbehereDbContext())
                    {
                        person curr = dbctx.persons.Single(p => p.nick == nuinf.loggedinnick);
                        dbctx.personauthdevfavourites.RemoveRange(curr.personauthdevfavourites);
                        dbctx.SaveChanges();
                        curr.appauthdevlistmode = AppAuthDevListMode.ManualListOnly;
                        int priority = 0;
                        // Priorities are 1 to n in array order, and GetPassableAuthDevices sorts
                        // favourites by them ascending.
                        foreach (var a in ads)
                        {
                            curr.personauthdevfavourites.Add(new personauthdevfavourite
                            {
                                authentdeviceid = a.authentdeviceid,
                                priority = ++priority,
                                color = a.color
                            });
                        }
                        dbctx.SaveChanges();
                    }
                    break;
                default:
                    throw new Exception("Unsupported logged in user type");
            }
        }
    }
}
