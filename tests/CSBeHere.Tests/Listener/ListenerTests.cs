/*
 * Tests the server's UDP listener against the controller simulator, each test on a fresh Door: a
 * controller, its gate-1 reader, and an area open at all hours to an employee and closed to a
 * visitor, each with a chip. ListenerFixture, shared by the class, supplies the listener, the mail
 * and bug tracker receivers and the event log. The constructor makes a simulator on the fixture's
 * port for the new serial, and Dispose closes it. Tests send packets through the simulator and
 * read replies with Answer or WaitFor. They poll the database with Eventually, because the server
 * writes its records after it answers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using brironex;
using brironex.Scheduling.Tasks;
using ControllerSimulator;
using Csbehere.Arduino;
using CSBeHereEFModel;
using MilaLio.Utils;
using Xunit;

namespace CSBeHere.Tests.Listener
{
    /// <summary>
    /// The door controllers' UDP protocol (jobs L1-L10) between the server's listener and the
    /// controller simulator, on data each test makes.
    /// </summary>
    [Collection("Database")]
    public class ListenerTests : IClassFixture<ListenerFixture>, IDisposable
    {
        /// <summary>
        /// The shared fixture, used for its port, captured mail, filed bugs and event log.
        /// </summary>
        readonly ListenerFixture server;
        readonly Door door;
        readonly Controller sim;

        public ListenerTests(ListenerFixture server)
        {
            this.server = server;
            door = new Door();
            // A serial of its own per test, so replies and rows are told apart from those of other
            // tests on the same listener.
            sim = new Controller(door.Serial, new IPEndPoint(IPAddress.Loopback, server.Port));
        }

        public void Dispose() => sim.Dispose();

        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The first n bytes of a new GUID; n can be at most 16.
        /// </summary>
        static byte[] RandomBytes(int n) => Guid.NewGuid().ToByteArray().Take(n).ToArray();

        /// <summary>
        /// A controller with a reader at gate 1 into a building, a person who may enter it at any
        /// time and one who may not, each with a chip (EM descriptor, so it reads as Wiegand-26,
        /// full RFID and MIVEZO).
        /// </summary>
        class Door
        {
            /// <summary>
            /// Four random bytes, shared by the controller row and the simulator.
            /// </summary>
            public readonly byte[] Serial = RandomBytes(4);
            public readonly int ControllerId, DeviceId, AreaId, EmployeeId, VisitorId;
            public readonly personkey EmployeeKey, VisitorKey;

            public Door()
            {
                using (var ctx = new CsbehereDbContext())
                {
                    var building = new area { name = U("Budova") };
                    var schedule = new weekschedule { name = U("Stále") };
                    // Each weekday is a 0:00 to 0:00 shift worth 24 hours, so the role may enter
                    // at any time.
                    foreach (EnumDay day in Enum.GetValues(typeof(EnumDay)))
                        schedule.shifts.Add(new shift { weekday = day, fromtime = TimeSpan.Zero, totime = TimeSpan.Zero, hours = 24 });
                    var role = new role { name = U("Zaměstnanec"), accesscontroltype = AccessControlLevel.Level2 };
                    role.roleareas.Add(new rolearea { area = building, accesstype = AreaAccessType.AreaWeekSchedule, weekschedule = schedule });
                    var team = new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };
                    var employee = new person { firstname = "Jana", lastname = U("Nováková"), nick = U("jn"), team = team };
                    employee.roles.Add(role);
                    var visitor = new person { firstname = "Petr", lastname = U("Svoboda"), nick = U("ps"), team = team };
                    var cat = new personkeycat { name = U("Čip") };
                    var employeekey = new personkey { person = employee, personkeycat = cat };
                    employeekey.SetData(KeyTechId.descriptor, RandomBytes(5));
                    var visitorkey = new personkey { person = visitor, personkeycat = cat };
                    visitorkey.SetData(KeyTechId.descriptor, RandomBytes(5));
                    var controller = new controller { name = U("Vchod"), serialnr = Serial };
                    // keybinarydata1 is the serial followed by byte 1, which ties the reader to
                    // gate 1; every read below uses gate 1.
                    var device = new authentdevice { name = U("Vstup"), devicetechid = DeviceTechId.WIEGAND_26, keybinarydata1 = Serial.Concat(new byte[] { 1 }).ToArray(), controller = controller, toarea = building };
                    // Keys, persons and device are added explicitly; role, area, team and
                    // controller are saved through their references.
                    ctx.personkeys.Add(employeekey);
                    ctx.personkeys.Add(visitorkey);
                    ctx.persons.Add(employee);
                    ctx.persons.Add(visitor);
                    ctx.authentdevices.Add(device);
                    ctx.SaveChanges();
                    (ControllerId, DeviceId, AreaId, EmployeeId, VisitorId, EmployeeKey, VisitorKey) =
                        (controller.controllerid, device.authentdeviceid, building.areaid, employee.personid, visitor.personid, employeekey, visitorkey);
                }
            }
        }

        /// <summary>
        /// What the server writes beside its answer may come a moment after it.
        /// </summary>
        static T Eventually<T>(Func<CsbehereDbContext, T> query, Func<T, bool> done)
        {
            // Polls for ten seconds with a new context each time, so rows committed later are
            // seen. On timeout it returns the last result instead of throwing, so the caller's
            // assertion reports the failure.
            var until = DateTime.Now.AddSeconds(10);
            while (true)
            {
                T result;
                using (var ctx = new CsbehereDbContext())
                    result = query(ctx);
                if (done(result) || DateTime.Now > until)
                    return result;
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Fixed timing values, with bitStd NaN; L6 shows a NaN deviation being stored as null.
        /// </summary>
        static ChipOnWiegand26 W26(personkey key) => new ChipOnWiegand26 { gate = new byte[] { 1 }, chipid = key.wiegand26, meanDt = 500, bitStd = float.NaN };

        /// <summary>
        /// Pads or cuts the chip to the 10-byte field; 5 bytes give those 5 and then 5 zeros, while
        /// chipidlength carries the real length.
        /// </summary>
        static byte[] Padded(byte[] chip) => chip.Concat(new byte[10]).Take(10).ToArray();

        /// <summary>
        /// The code of the next RESP_RETCODE reply, or 0xFF when none comes. These tests read 1 as
        /// granted, 0 as denied and 3 as already inside.
        /// </summary>
        byte Answer() => sim.WaitFor<ResultCodes>(UCFUN.RESP_RETCODE)?.Code ?? 0xFF;

        [Fact]
        public void L1_PacketWithBadDigestOrReplayedNonceIsDiscardedAndLogged()
        {
            // Two answered heartbeats leave two valid datagrams in Sent.
            sim.Heartbeat();
            Assert.NotNull(sim.WaitFor(USFUN.TIMESYNC));
            sim.Heartbeat();
            Assert.NotNull(sim.WaitFor(USFUN.TIMESYNC));

            // Flipping the last byte of the second datagram spoils its digest; the first is then
            // resent unchanged as a replay. Neither may bring a TIMESYNC within 1.5 s.
            var forged = (byte[])sim.Sent[1].Clone();
            forged[forged.Length - 1] ^= 0xFF;
            sim.SendRaw(forged);
            var replayed = sim.Sent[0];
            sim.SendRaw(replayed);
            Assert.Null(sim.WaitFor(USFUN.TIMESYNC, 1500));

            // Event log entries are searched by each datagram's hex dump: the forged one must be
            // logged once with DigestFailed, and the replay once.
            Assert.Single(Eventually(_ => server.EventLogEntries(BitConverter.ToString(forged)), e => e.Length > 0), e => e.Contains("DigestFailed"));
            Assert.Single(Eventually(_ => server.EventLogEntries(BitConverter.ToString(replayed)), e => e.Length > 0));
            // the received datagrams are all in the UDP log, the discarded ones too
            var port = sim.Port;
            // All four datagrams, the two discarded included, must be stored; they are counted by
            // the simulator's source port.
            Assert.Equal(4, Eventually(ctx => ctx.udpdata_received.Count(d => d.port == port), n => n == 4));
        }

        [Fact]
        public void L2_HeartbeatGetsTimeSyncAndDoorIntervals()
        {
            sim.Heartbeat();
            var time = sim.WaitFor<TimeSyncPacket>(USFUN.TIMESYNC).Value;
            // The reply holds whole seconds from the epoch used here plus milliseconds; the result
            // must fall within 5 s before now.
            Assert.InRange(new DateTime(2000, 1, 1).AddSeconds(time.current_time).AddMilliseconds(time.fraction_ms), DateTime.Now.AddSeconds(-5), DateTime.Now);
            // With no door intervals set up, the SETDOORINTERVALS reply carries count 0.
            Assert.Equal(0, sim.WaitFor<OpenDoorIntervals>(USFUN.SETDOORINTERVALS).Value.count);
        }

        [Fact]
        public void L2_HeartbeatFlagsWriteWakeupReportSdAndSyncBuzzerSignals()
        {
            string admin = U("spravce").Replace(" ", "") + "@example.cz";
            using (var ctx = new CsbehereDbContext())
            {
                var c = ctx.controllers.Find(door.ControllerId);
                // signalsdirty asks the server to push the global buzzer signals 21 to 24 to the
                // controller and then clear the flag, as checked below.
                c.signalsdirty = true;
                c.reportmissingsdemail = admin;
                // Reuses the single globals row or adds one.
                var global = ctx.csbehereglobals.SingleOrDefault() ?? ctx.csbehereglobals.Add(new csbehereglobal { dbversion = 1, personkeycat = new personkeycat { name = U("Čip") } });
                (global.successsignal, global.failuresignal, global.corruptedsignal, global.unknownsignal) = (21, 22, 23, 24);
                var smtp = ctx.smtpsettings.SingleOrDefault() ?? ctx.smtpsettings.Add(new smtpsetting { fromaddress = "csbehere@example.cz", fromname = "CSBeHere" });
                (smtp.host, smtp.port, smtp.enablessl, smtp.username) = ("127.0.0.1", server.SmtpPort, false, null);
                ctx.SaveChanges();
            }
            var first = DateTime.Today.AddHours(6);
            // SD counters the controller reports: 3 authentication failures from 6:00 to 6:05 and
            // 1 door failure at 6:00, expected back as two discardedsdentries rows.
            sim.SdState = new SdStateData { auth_failcount = 3, auth_firsttimefail = Controller.Seconds(first), auth_lasttimefail = Controller.Seconds(first.AddMinutes(5)), door_failcount = 1, door_firsttimefail = Controller.Seconds(first), door_lasttimefail = Controller.Seconds(first) };
            // A controller without door-interval support should end up with
            // SetDoorStateUnsupported set.
            sim.DoorIntervalsSupported = false;

            // One heartbeat carrying the reset, SD failed and SD write failed flags.
            sim.Heartbeat(LantavexListener.HBTYPE_RESET | LantavexListener.HBTYPE_SDFAILED | LantavexListener.HBTYPE_SDWRITEFAILED);

            // the SD counters are taken and acknowledged last
            Assert.Equal(0u, Eventually(_ => sim.SdState.auth_failcount, n => n == 0));
            Assert.Equal((21, 22, 23, 24), (sim.PublicData.Buzzer.allowedsignal, sim.PublicData.Buzzer.rejectedsignal, sim.PublicData.Buzzer.corruptedsignal, sim.PublicData.Buzzer.unknownsignal));
            using (var ctx = new CsbehereDbContext())
            {
                Assert.False(ctx.controllers.Find(door.ControllerId).signalsdirty);
                // The reset flag is logged as the controller's only log row, with this message.
                Assert.Equal("Kontrolér byl spuštěn znovu.", ctx.controllerlogs.Single(l => l.controllerid == door.ControllerId).message);
                Assert.Equal(new[] { (DiscardedSdEntryType.Authentication, 3, first, first.AddMinutes(5)), (DiscardedSdEntryType.DoorState, 1, first, first) },
                    ctx.discardedsdentries.Where(e => e.controllerid == door.ControllerId).OrderBy(e => e.entrytype).AsEnumerable().Select(e => (e.entrytype, e.discardedcount, e.discardedfrom, e.discardedto)));
            }
            var info = LantavexCommunication.GetAllControllersInfos().Single(ci => ci.serialnr.SequenceEqual(door.Serial));
            Assert.Equal((ArduinoSdState.Failed, true), (info.sdstate, info.SetDoorStateUnsupported));

            // the failed SD card is mailed once a day
            sim.Heartbeat(LantavexListener.HBTYPE_SDFAILED);
            // Two TIMESYNC replies are awaited, because the first heartbeat's reply has not been
            // read yet.
            Assert.NotNull(sim.WaitFor(USFUN.TIMESYNC));
            Assert.NotNull(sim.WaitFor(USFUN.TIMESYNC));
            // Waits up to ten seconds, searching a ToArray copy of Messages.
            for (int i = 0; i < 100 && !server.Smtp.Messages.ToArray().Any(m => m.To.Contains(admin)); i++)
                Thread.Sleep(100);
            // Exactly one mail to admin after two SD-failed heartbeats shows the mail is not
            // repeated within the day.
            var mail = Assert.Single(server.Smtp.Messages.ToArray(), m => m.To.Contains(admin));
            // The mail names the serial in BitConverter form.
            Assert.Contains(BitConverter.ToString(door.Serial), mail.Data);
        }

        [Fact]
        public void L3_Wiegand26ChipIsGrantedWithRightsAndDeniedWithout()
        {
            sim.Send(UCFUN.CHIPONWIEGAND26, W26(door.EmployeeKey));
            Assert.Equal(1, Answer());
            sim.Send(UCFUN.CHIPONWIEGAND26, W26(door.VisitorKey));
            // The visitor has no role, so the read is denied with 0.
            Assert.Equal(0, Answer());

            // Only the granted read creates an authentication, with person, key and target area.
            // Both reads appear in dooropenings, the visitor's negated so it sorts first.
            var passes = Eventually(ctx => ctx.authentications.Where(a => a.authentdeviceid == door.DeviceId).Select(a => new { a.personid, a.personkeyid, a.toareaid }).ToList(), l => l.Count > 0);
            Assert.Equal(new { personid = (int?)door.EmployeeId, personkeyid = (int?)door.EmployeeKey.personkeyid, toareaid = (int?)door.AreaId }, Assert.Single(passes));
            Assert.Equal(new[] { -door.VisitorId, door.EmployeeId }, Eventually(ctx => ctx.Database.SqlQuery<int>(
                "select case when accepted then personid else -personid end from dbo.dooropenings where controllerid = @p0 order by 1", door.ControllerId).ToArray(), a => a.Length == 2));
        }

        /// <summary>
        /// The simulator's command line, started twice as the README starts it: the second start
        /// takes the next restart number, so its reading is not discarded as a replay.
        /// </summary>
        [Fact]
        public void L3_SimulatorCommandLineSendsChipReads()
        {
            // A temporary working directory per test, deleted in finally.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "controller-" + Guid.NewGuid().ToString("N"))).FullName;
            string Read(personkey key)
            {
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ControllerSimulator.exe");
                // Arguments: the listener address, the serial and the w26 code, both as hex
                // without dashes; bytes 0A 1B 2C give "0A1B2C".
                var start = new ProcessStartInfo("mono", $"\"{exe}\" 127.0.0.1:{server.Port} {BitConverter.ToString(door.Serial).Replace("-", "")} w26 {BitConverter.ToString(key.wiegand26).Replace("-", "")}")
                    { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
                using (var process = Process.Start(start))
                    return process.StandardOutput.ReadToEnd().Trim();
            }
            try
            {
                // A tuple is evaluated left to right, so the employee's process runs before the
                // visitor's; each prints its answer line.
                Assert.Equal(("answer 1", "answer 0"), (Read(door.EmployeeKey), Read(door.VisitorKey)));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void L3_ChipOfSomeoneAlreadyInTheAreaOnlySignals()
        {
            using (var ctx = new CsbehereDbContext())
                ctx.writeswaccess(door.DeviceId, AuthType.SW_Card, door.VisitorId, true, DateTime.Now, DateTime.Now);
            sim.Send(UCFUN.CHIPONWIEGAND26, W26(door.VisitorKey));
            Assert.Equal(3, Answer());
            Assert.Equal(door.VisitorId, Eventually(ctx => ctx.signals.Where(s => s.authentdeviceid == door.DeviceId).Select(s => s.personid).FirstOrDefault(), p => p != null));
        }

        [Fact]
        public void L4_FullRfidChipWithActivityButton()
        {
            int activityid, buttonid;
            using (var ctx = new CsbehereDbContext())
            {
                var lunch = new activity { name = U("Oběd"), activitycategory = new activitycategory { name = U("Přestávky") } };
                // A random button id from 1 to 249; any button already holding that id is removed
                // first.
                var button = new wiegandbutton { wiegandid = (byte)(new Random().Next(1, 250)), setactivity = true, activity = lunch };
                ctx.wiegandbuttons.RemoveRange(ctx.wiegandbuttons.Where(b => b.wiegandid == button.wiegandid));
                ctx.wiegandbuttons.Add(button);
                ctx.SaveChanges();
                (activityid, buttonid) = (lunch.activityid, button.wiegandid);
            }
            var chip = door.EmployeeKey.keybinarydata1;
            // A full RFID read with the button pressed is granted, and its pass carries the
            // button's activity.
            sim.Send(UCFUN.CHIPONWIEGANDFULLWACT, new ChipOnWiegandFullWAct { gate = new byte[] { 1 }, chipid = Padded(chip), chipidlength = (byte)chip.Length, meanDt = 480, bitStd = 12, activity = (byte)buttonid });
            Assert.Equal(1, Answer());
            // Two raw timings, 510 and 490, with rawdatacount 2; activity 0xFF in the base data
            // gives this pass no activity.
            var raw = new ushort[64];
            raw[0] = 510;
            raw[1] = 490;
            sim.Send(UCFUN.CHIPONWIEGANDFULL_W_ACT_RAW, new ChipOnWiegandFullWActRaw
            {
                basedata = new ChipOnWiegandFullWAct { gate = new byte[] { 1 }, chipid = Padded(chip), chipidlength = (byte)chip.Length, meanDt = 500, bitStd = 10, activity = 0xFF },
                discardedbits = 2,
                rawdata = raw,
                rawdatacount = 2,
            });
            Assert.Equal(1, Answer());
            var unknown = RandomBytes(5);
            // An unknown 5-byte chip is denied and makes no pass, so exactly two passes remain.
            sim.Send(UCFUN.CHIPONWIEGANDFULL, new ChipOnWiegandFull { gate = new byte[] { 1 }, chipid = Padded(unknown), chipidlength = 5, meanDt = 500, bitStd = 10 });
            Assert.Equal(0, Answer());

            var passes = Eventually(ctx => ctx.authentications.Where(a => a.authentdeviceid == door.DeviceId).OrderBy(a => a.requesttime)
                .Select(a => new { a.personid, a.activityid, a.rawwieganddata }).ToList(), l => l.Count == 2);
            Assert.Equal(new int?[] { door.EmployeeId, door.EmployeeId }, passes.Select(p => p.personid));
            Assert.Equal(activityid, passes[0].activityid);
            Assert.Null(passes[1].activityid);
            // The raw timings are stored as little-endian ushorts: 510 is 0x01FE, giving 254, 1,
            // and 490 is 0x01EA, giving 234, 1.
            Assert.Equal(new byte[] { 254, 1, 234, 1 }, passes[1].rawwieganddata);
        }

        [Fact]
        public void L5_MivezoChipIsGrantedWithRightsAndDeniedWithout()
        {
            // Reverses the viscode bytes and reads them as a uint; on a little-endian host this
            // reads them big-endian, so 01 02 03 04 gives 0x01020304.
            uint Code(personkey key) => BitConverter.ToUInt32(key.viscode.Reverse().ToArray(), 0);
            sim.Send(UCFUN.CHIPONVIS, new ChipOnMIVEZO { gate = new byte[] { 1 }, chipid = Code(door.EmployeeKey) });
            Assert.Equal(1, Answer());
            sim.Send(UCFUN.CHIPONVIS, new ChipOnMIVEZO { gate = new byte[] { 1 }, chipid = Code(door.VisitorKey) });
            Assert.Equal(0, Answer());
            Assert.Equal(door.EmployeeId, Eventually(ctx => ctx.authentications.Where(a => a.authentdeviceid == door.DeviceId).Select(a => a.personid).SingleOrDefault(), p => p != null));
        }

        [Fact]
        public void L6_CorruptedReadingsAreKept()
        {
            // A 19-bit corrupted read with a NaN deviation, then a 9-bit raw one with one
            // discarded bit.
            sim.Send(UCFUN.CORRUPTEDCHIP, new WriteCorrupted { gate = new byte[] { 1 }, rawData = 0x2A5F3, bitCount = 19, std = float.NaN, mean = 700 });
            sim.Send(UCFUN.CORRUPTEDCHIP_RAW, new WriteCorruptedRaw
            {
                basedata = new WriteCorrupted { gate = new byte[] { 1 }, rawData = 0x1FF, bitCount = 9, std = 40, mean = 650 },
                discardedbits = 1,
                rawdata = new ushort[64],
                rawdatacount = 1,
            });
            // Ordered by bit count, so the 9-bit raw read comes first.
            var readings = Eventually(ctx => ctx.corruptedchipreadings.Where(c => c.authentdeviceid == door.DeviceId).OrderBy(c => c.bitcount).ToList(), l => l.Count == 2);
            Assert.Equal((9, 1, (float?)40), (readings[0].bitcount, readings[0].discardedcount ?? 0, readings[0].standarddev));
            // rawData 0x1FF is stored as 8 little-endian bytes: FF 01 and then zeros.
            Assert.Equal(new byte[] { 0xFF, 0x01, 0, 0, 0, 0, 0, 0 }, readings[0].bytes);
            // The NaN deviation is stored as null, and the plain read has no discarded count.
            Assert.Equal((19, (byte?)null, (float?)null, 700f), (readings[1].bitcount, readings[1].discardedcount, readings[1].standarddev, readings[1].meandt));
        }

        [Fact]
        public void L7_DoorStateIsKept()
        {
            var opened = DateTime.Today.AddHours(7).AddMinutes(58);
            // Seconds converts the time to the controller's clock; state 1 should be stored as
            // DoorState.Open at that time and not automated.
            sim.Send(UCFUN.DOORSTATE, new DoorStateReq { state = 1, time = Controller.Seconds(opened) });
            Assert.Equal(1, Answer());
            var state = Eventually(ctx => ctx.controllerdoorstates.Where(s => s.controller.controllerid == door.ControllerId).ToList(), l => l.Count > 0);
            Assert.Equal((DoorState.Open, opened, false), (Assert.Single(state).doorstate, state[0].hwwritetime, state[0].automated));
        }

        [Fact]
        public void L8_FaultIsLoggedAndReachesTheBugTracker()
        {
            var at = DateTime.Today.AddHours(3);
            // The CRLF and the GUID make the text unique, so the bug can be found by its comment;
            // short_desc gets the line break replaced by two spaces.
            var text = "Reader 2 does not answer\r\nsince the last restart " + Guid.NewGuid();
            sim.Fault(2, at, text);
            Assert.Equal(1, Answer());
            var log = Eventually(ctx => ctx.controllerlogs.Where(l => l.controllerid == door.ControllerId).ToList(), l => l.Count > 0);
            Assert.Equal((at, ArduinoSeverityLevel.Error, text), (Assert.Single(log).occuredat, log[0].severity, log[0].message));
            // Waits for the bug in a ToArray copy of the filed bugs, found by the text in its
            // comment.
            var bug = Eventually(_ => server.BugTracker.Bugs.ToArray().FirstOrDefault(b => b["comment"].Contains(text)), b => b != null);
            Assert.Equal((text.Replace("\r\n", "  "), "3"), (bug["short_desc"], bug["projectid"]));
            Assert.Contains("serialnr: " + BitConverter.ToString(door.Serial), bug["comment"]);
        }

        [Fact]
        public void L10_RefreshGivesTheListenerTheControllersOfTheDatabase()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var c = ctx.controllers.Find(door.ControllerId);
                c.reportnotresponding = true;
                ctx.SaveChanges();
            }
            // The period is set before TryStart; the task is paused in finally whether or not the
            // listener picks up the controller.
            var refresh = new ControllerInfosRefresh { ExecutionPeriod = TimeSpan.FromMilliseconds(100) };
            refresh.TryStart();
            try
            {
                var info = Eventually(_ => LantavexCommunication.GetAllControllersInfos().FirstOrDefault(ci => ci.serialnr.SequenceEqual(door.Serial)), ci => ci != null);
                // reportnotresponding appears as DoReport_Lantavex; mail reporting is off, and the
                // controller is not responding with no IP, since this test's simulator sends
                // nothing.
                Assert.Equal((true, false, false, null), (info.DoReport_Lantavex, info.DoReport_Mail, info.IsResponding_Lantavex, info.ip));
                Assert.StartsWith("Vchod", info.name);
            }
            finally
            {
                refresh.Pause();
            }
        }
    }
}
