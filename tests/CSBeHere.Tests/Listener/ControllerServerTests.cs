using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using brironex;
using ControllerSimulator;
using Csbehere.Arduino;
using Csbehere.Utils;
using CSBeHereEFModel;
using csbeheresrv.OfflineAuthorization;
using MilaLio.Utils;
using Xunit;
using ICSBeHereAccess = brironex.ICSBeHereAccess;

namespace CSBeHere.Tests.Listener
{
    /// <summary>
    /// Jobs S4, S7, S8 and S9 (with L9 and L10) and the notification of L3 against the started
    /// server (its UDP endpoint of App.config, 127.0.0.1:43536) and the controller simulator, through
    /// the client library and the server's own contract on the endpoints of the test config.
    /// </summary>
    [Collection("Database")]
    public class ControllerServerTests : IClassFixture<Server.ServerFixture>, IDisposable
    {
        /// <summary>
        /// Set only on the employee, but Call sends it for any nick.
        /// </summary>
        const string Password = "heslo";
        /// <summary>
        /// A random four-byte serial per test instance, so controllers from other tests or runs
        /// never match.
        /// </summary>
        readonly byte[] serial = Guid.NewGuid().ToByteArray().Take(4).ToArray();
        readonly int controllerid, roleid;
        readonly person employee, visitor;
        readonly personkey employeekey, visitorkey;
        readonly Controller sim;

        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Credentials are Base64 of UTF-16 little-endian bytes; "ab" becomes 61 00 62 00 and then
        /// "YQBiAA==".
        /// </summary>
        static string B64(string text) => Convert.ToBase64String(Encoding.Unicode.GetBytes(text));

        /// <summary>
        /// A controller with a reader at gate 1 into a building; a person with a password who may
        /// enter at any time and open the controller's door remotely, and a visitor; both with chips.
        /// The controller has sent its first heartbeat.
        /// </summary>
        public ControllerServerTests()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var building = new area { name = U("Budova") };
                var schedule = new weekschedule { name = U("Stále") };
                // Every weekday gets a shift from 0:00 to 0:00 worth 24 hours; the role's area
                // access uses this schedule, so the employee may enter at any time.
                foreach (EnumDay day in Enum.GetValues(typeof(EnumDay)))
                    schedule.shifts.Add(new shift { weekday = day, fromtime = TimeSpan.Zero, totime = TimeSpan.Zero, hours = 24 });
                var controller = new controller { name = U("Vrátnice"), serialnr = serial };
                var role = new role { name = U("Vrátný"), accesscontroltype = AccessControlLevel.Level2 };
                role.roleareas.Add(new rolearea { area = building, accesstype = AreaAccessType.AreaWeekSchedule, weekschedule = schedule });
                // canOpenDoor lets holders of the role open this controller remotely, as S4 does.
                role.rolecontrollers.Add(new rolecontroller { controller = controller, canOpenDoor = true });
                var team = new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };
                employee = new person { firstname = "Karel", lastname = U("Dvořák"), nick = U("kd"), team = team };
                // Only the employee gets the password and the role; the visitor has a chip but no
                // rights.
                employee.SetPassword(Password);
                employee.roles.Add(role);
                visitor = new person { firstname = "Petr", lastname = U("Svoboda"), nick = U("ps"), team = team };
                var cat = new personkeycat { name = U("Čip") };
                employeekey = new personkey { person = employee, personkeycat = cat };
                // Five random bytes as descriptor data; the tests use the key's wiegand26,
                // keybinarydata1 and viscode values, which are taken from it.
                employeekey.SetData(KeyTechId.descriptor, Guid.NewGuid().ToByteArray().Take(5).ToArray());
                visitorkey = new personkey { person = visitor, personkeycat = cat };
                visitorkey.SetData(KeyTechId.descriptor, Guid.NewGuid().ToByteArray().Take(5).ToArray());
                ctx.personkeys.Add(employeekey);
                ctx.personkeys.Add(visitorkey);
                // keybinarydata1 is the serial followed by byte 1, which ties this reader to gate
                // 1 of the controller; every chip read below uses gate 1.
                ctx.authentdevices.Add(new authentdevice { name = U("Vstup"), devicetechid = DeviceTechId.WIEGAND_26, keybinarydata1 = serial.Concat(new byte[] { 1 }).ToArray(), controller = controller, toarea = building });
                ctx.SaveChanges();
                (controllerid, roleid) = (controller.controllerid, role.roleid);
            }
            sim = new Controller(serial, new IPEndPoint(IPAddress.Loopback, 43536));
            sim.Heartbeat();
            // The TIMESYNC reply shows the heartbeat was accepted, so the server treats the
            // controller as connected before any test body runs.
            Assert.NotNull(sim.WaitFor(USFUN.TIMESYNC));
        }

        public void Dispose() => sim.Dispose();

        /// <summary>
        /// The endpoints of the test config, built here: for a contract named in the config Mono
        /// searches the types of every loaded assembly, which fails once one with WPF types is loaded.
        /// </summary>
        static readonly (Binding binding, string address) Person = (new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly) { Security = { Transport = { ClientCredentialType = HttpClientCredentialType.Basic } } }, "http://127.0.0.1:43532/CSBeHereAccess/");
        static readonly (Binding binding, string address) Terminal = (new CustomBinding(new BinaryMessageEncodingBindingElement(), new TcpTransportBindingElement()), "net.tcp://127.0.0.1:43531/CSBeHereAccess/");

        /// <summary>
        /// One call on a new channel of the endpoint, signed in as the person if a nick is given.
        /// </summary>
        static T Call<TContract, T>((Binding binding, string address) endpoint, Func<TContract, T> call, string nick = null)
        {
            // A new factory per call, so each call signs in on its own. Close runs on success;
            // after an exception Abort is used instead, because Close on a faulted factory throws
            // and would hide the original exception, which is rethrown for Assert.Throws.
            var factory = new ChannelFactory<TContract>(endpoint.binding, endpoint.address);
            if (nick != null)
            {
                factory.Credentials.UserName.UserName = B64(nick);
                factory.Credentials.UserName.Password = B64(Password);
            }
            try
            {
                var result = call(factory.CreateChannel());
                factory.Close();
                return result;
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }

        /// <summary>
        /// Shorthand for the server's own contract.
        /// </summary>
        static T Call<T>((Binding binding, string address) endpoint, Func<ICSBeHereAccess, T> call, string nick = null) => Call<ICSBeHereAccess, T>(endpoint, call, nick);

        [Fact]
        public void S4_OpenLantavexDoorAndOpenDoorMakeTheControllerOpen()
        {
            using (var ctx = new CsbehereDbContext())
            {
                // A favourite with openTime 3500, the time the server is expected to use when a
                // call passes 0.
                ctx.personcontrollerfavourites.Add(new personcontrollerfavourite { personid = employee.personid, controllerid = controllerid, openTime = 3500 });
                ctx.SaveChanges();
            }
            // the client library's contract (CSBeHereAccessClient) and the server's own
            Assert.Equal(new ushort[] { 1200, 3500 }, Call<CSBeHereSrvAccess.CSBeHereAccessReference.ICSBeHereAccess, ushort[]>(Person,
                client => new[] { client.OpenLantavexDoor(serial, 1200), client.OpenLantavexDoor(serial, 0) }, employee.nick));
            // OpenDoor takes the controller id rather than the serial; with no time given it
            // should also use the favourite's 3500.
            Call(Person, cbha => { cbha.OpenDoor(controllerid); return 0; }, employee.nick);

            // Openings lists what the simulator received, in order: the explicit 1200, then 3500
            // twice from the favourite, each with a null second value.
            Assert.Equal(new (ushort, byte?)[] { (1200, null), (3500, null), (3500, null) }, sim.Openings);
            // Each of the three openings must also be logged as accepted for the employee.
            using (var ctx = new CsbehereDbContext())
                Assert.Equal(new[] { employee.personid, employee.personid, employee.personid }, ctx.Database.SqlQuery<int>(
                    "select personid from dbo.dooropenings where controllerid = @p0 and accepted", controllerid));
        }

        [Fact]
        public void S4_DoorOfAControllerNotConnectedYetIsReportedAsSuch()
        {
            // Adds a controller to the employee's role with or without canOpenDoor; no simulator
            // ever connects it.
            byte[] Controller(bool canopen)
            {
                var serialnr = Guid.NewGuid().ToByteArray().Take(4).ToArray();
                using (var ctx = new CsbehereDbContext())
                {
                    ctx.roles.Find(roleid).rolecontrollers.Add(new rolecontroller { controller = new controller { name = U("Sklad"), serialnr = serialnr }, canOpenDoor = canopen });
                    ctx.SaveChanges();
                }
                return serialnr;
            }
            var forbidden = Controller(false);
            var unconnected = Controller(true);

            // Without canOpenDoor the call faults with AccessDeniedFault. With it, the fault is
            // ControllerCommunicationFault with code NCY, carrying the serial as ControllerId.
            Assert.Throws<FaultException<AccessDeniedFault>>(() => Call(Person, cbha => cbha.OpenLantavexDoor(forbidden, 0), employee.nick));
            var fault = Assert.Throws<FaultException<ControllerCommunicationFault>>(() => Call(Person, cbha => cbha.OpenLantavexDoor(unconnected, 0), employee.nick));
            Assert.Equal("NCY", fault.Code.Name);
            Assert.Equal(unconnected, fault.Detail.ControllerId);
        }

        [Fact]
        public void L3_ChipPassReachesThePersonsNotificationSession()
        {
            // Notified signs in a notification session as the employee and runs the action; its
            // result is used as the authentication key below, which must belong to the employee.
            var notified = Server.ServerFixture.Notified(employee.nick, Password, () =>
            {
                // A Wiegand-26 read at gate 1; reply code 1 is the grant.
                sim.Send(UCFUN.CHIPONWIEGAND26, new ChipOnWiegand26 { gate = new byte[] { 1 }, chipid = employeekey.wiegand26, meanDt = 500, bitStd = 10 });
                Assert.Equal((byte?)1, sim.WaitFor<ResultCodes>(UCFUN.RESP_RETCODE)?.Code);
            });
            using (var ctx = new CsbehereDbContext())
                Assert.Equal(employee.personid, ctx.authentications.Find(notified).personid);
        }

        [Fact]
        public void S7_PublicEepromIsReadAndWritten()
        {
            // The public EEPROM bytes are read from the simulator; valid and the buzzer's rejected
            // signal must match what the simulator holds.
            var data = PubData.FromBytes(Call(Terminal, cbha => cbha.GetPublicData(serial)));
            Assert.Equal((true, sim.PublicData.Buzzer.rejectedsignal), (data.valid, data.Buzzer.rejectedsignal));

            // Round trip: change one field, write the whole structure back as bytes, then check
            // both the simulator and a fresh read.
            data.Buzzer.rejectedsignal = 9;
            Call(Terminal, cbha => { cbha.SetPublicData(serial, NativeUtils.StructureToByteArray(data)); return 0; });

            Assert.Equal(9, sim.PublicData.Buzzer.rejectedsignal);
            Assert.Equal(9, PubData.FromBytes(Call(Terminal, cbha => cbha.GetPublicData(serial))).Buzzer.rejectedsignal);
        }

        [Fact]
        public void S8_OfflineAuthorizationsAreUploadedAndTheirLogDownloaded()
        {
            // The first upload sends the authorizations; a second one with nothing changed reports
            // NotNecessary.
            Assert.Equal(ArduinoUploadResult.Uploaded, Call(Terminal, cbha => cbha.UploadOfflineAuthorization(controllerid, true)));
            Assert.Equal(ArduinoUploadResult.NotNecessary, Call(Terminal, cbha => cbha.UploadOfflineAuthorization(controllerid, true)));
            // The employee's key is authorized offline at gate 1 as Wiegand-26, matched on its
            // first 3 bytes; the visitor, who has no rights, is absent.
            Assert.Contains(sim.OfflineAuthorizations, a => a.gate == 1 && a.kind == UCFUN.CHIPONWIEGAND26 && a.key.Take(3).SequenceEqual(employeekey.wiegand26));
            Assert.DoesNotContain(sim.OfflineAuthorizations, a => a.key.Take(3).SequenceEqual(visitorkey.wiegand26));

            var morning = DateTime.Today.AddHours(7);
            // Offline reads stored in the simulator's log: the employee granted at 7:00, and the
            // visitor's full key denied a minute later.
            Assert.True(sim.ReadOffline(1, UCFUN.CHIPONWIEGAND26, employeekey.wiegand26, morning));
            Assert.False(sim.ReadOffline(1, UCFUN.CHIPONWIEGANDFULL, visitorkey.keybinarydata1, morning.AddMinutes(1)));
            // a heartbeat saying the SD card has data makes the server download it
            sim.Heartbeat(LantavexListener.HBTYPE_HASDATA);
            Assert.NotNull(sim.WaitFor(USFUN.TIMESYNC));
            var noon = DateTime.Today.AddHours(12);
            var viscode = employeekey.viscode;
            // Waits up to 5 s for the download that the heartbeat triggered to empty the log.
            for (int i = 0; i < 50 && sim.OfflineLog.Count > 0; i++)
                Thread.Sleep(100);
            // A third read, by MIVEZO code at noon, goes into the now empty log, and the explicit
            // download below fetches it.
            Assert.True(sim.ReadOffline(1, UCFUN.CHIPONVIS, viscode, noon));
            Call(Terminal, cbha => { cbha.DownloadAuthLogsFromDevice(controllerid); return 0; });
            // the server's RETCODE that clears the log reaches the controller after the call returns
            for (int i = 0; i < 50 && sim.OfflineLog.Count > 0; i++)
                Thread.Sleep(100);

            // An empty log shows that the clearing reply arrived.
            Assert.Empty(sim.OfflineLog);
            using (var ctx = new CsbehereDbContext())
            {
                // Only granted reads become authentications, at 7:00 and 12:00. The denied visitor
                // read shows in dooropenings only; the query negates it, so ordering by the first
                // column puts it first.
                Assert.Equal(new[] { morning, noon }, ctx.authentications.Where(a => a.personid == employee.personid).OrderBy(a => a.requesttime).Select(a => a.requesttime));
                Assert.Equal(new[] { -visitor.personid, employee.personid, employee.personid }, ctx.Database.SqlQuery<int>(
                    "select case when accepted then personid else -personid end from dbo.dooropenings where controllerid = @p0 order by 1", controllerid));
            }
        }

        [Fact]
        public void S9_ConnectedControllersListTheController()
        {
            // The list must hold this serial exactly once: responding, with its last message
            // within the last minute, which is the constructor's heartbeat.
            var info = Assert.Single(Call(Terminal, cbha => cbha.GetConnectedControllers()), ci => ci.serialnr.SequenceEqual(serial));
            Assert.True(info.IsResponding_Lantavex);
            Assert.InRange(info.lastmsgtime, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }
    }
}
