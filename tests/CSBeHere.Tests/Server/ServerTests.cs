/*
 * Exercises the running server through WCF channels and its JSON endpoint, then checks the replies
 * and the rows written to the database. Each test builds its own data directly through
 * CsbehereDbContext with suffixed names, so tests do not collide on a shared database. NewPerson
 * and Pass write the data, and Call opens one channel on a named endpoint of the test config for a
 * single call. Credentials, when given, are Base64-encoded before sending. Membership in the
 * "Database" collection keeps xUnit from running these tests in parallel with other classes of
 * that collection, and one ServerFixture instance is shared by the class.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using brironex;
using brironex.Scheduling;
using CSBeHereEFModel;
using CSBeHereSrvAccess.CSBeHereAccessReference;
using Xunit;
using CsBeHereLicensingFault = brironex.CsBeHereLicensingFault;
using ICSBeHereAccess = brironex.ICSBeHereAccess;
using ICSBeHereNotificationCallback = brironex.ICSBeHereNotificationCallback;
using ICSBeHereNotificationService = brironex.ICSBeHereNotificationService;

namespace CSBeHere.Tests.Server
{
    /// <summary>
    /// Jobs S1-S3, S5, S6 and S10-S13 against the started server, through the client library
    /// (CSBeHereAccessClient, as 013 calls it) and the server's own contracts on the endpoints of the
    /// test config: "Person" signs in with HTTP Basic, "Terminal" is the anonymous net.tcp endpoint.
    /// </summary>
    [Collection("Database")]
    public class ServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Appends the first 8 hex digits of a new Guid, for example "Budova 3f2a9c1e", so that
        /// names stay unique when the same database is reused across tests and runs.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Takes the UTF-16 bytes of the text and encodes them in Base64, so a non-ASCII password
        /// such as "tajné heslo" travels as plain ASCII. Both WCF credentials and the Basic header
        /// in Json are encoded this way.
        /// </summary>
        static string B64(string text) => Convert.ToBase64String(Encoding.Unicode.GetBytes(text));

        /// <summary>
        /// Holds the entities NewPerson saved. Their generated ids are filled in by SaveChanges, so
        /// tests can use them after the context is gone.
        /// </summary>
        class World
        {
            public person person;
            public area area;
            public activity work;
            public authentdevice door;
            public role role;
        }

        /// <summary>
        /// Adds one shift for every EnumDay value, running from midnight to midnight with 24 hours.
        /// Access granted through this schedule therefore does not depend on the time the test
        /// runs.
        /// </summary>
        static weekschedule AllDay()
        {
            var ws = new weekschedule { name = U("Rozvrh") };
            foreach (EnumDay d in Enum.GetValues(typeof(EnumDay)))
                ws.shifts.Add(new shift { weekday = d, fromtime = TimeSpan.Zero, totime = TimeSpan.Zero, hours = 24 });
            return ws;
        }

        /// <summary>
        /// A person with a password and a duty, in a team without rounding that may do the work
        /// activity, with a role that lets him into the area at any time; a SW door leads there.
        /// </summary>
        static World NewPerson(string password)
        {
            // One context and one SaveChanges insert the whole graph. The team, role, area and
            // activity are reached through navigation properties from the duty and the door added
            // to their sets.
            using (var ctx = new CsbehereDbContext())
            {
                var w = new World
                {
                    area = new area { name = U("Budova") },
                    work = new activity { name = U("Práce"), activitycategory = new activitycategory { name = U("Test") }, presencemode = PresenceMode.Level1active, passpresence = true, normalordering = 1, appordering = 1, svgimage = Encoding.UTF8.GetBytes("<svg/>") },
                    role = new role { name = U("Zaměstnanec"), accesscontroltype = AccessControlLevel.Level2 },
                };
                // The rounding row carries only a name. This is the team "without rounding" the
                // summary speaks of.
                var team = new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };
                // Only the work activity is linked to the team here. S12 later adds a second
                // activity without appordering and expects MobileAppActivities to list only this
                // one.
                team.activities.Add(w.work);
                w.person = new person { firstname = "Eva", lastname = U("Dvořáková"), nick = U("ed"), team = team };
                // The password is set before saving. Tests then sign in with the same plain text,
                // Base64-encoded by Call.
                w.person.SetPassword(password);
                // The role's area access uses the all-day schedule, so the SW door opens into this
                // area at any hour.
                w.role.roleareas.Add(new rolearea { area = w.area, accesstype = AreaAccessType.AreaWeekSchedule, weekschedule = AllDay() });
                w.person.roles.Add(w.role);
                // Adding the duty inserts the person too, because the person is not added to any
                // set directly.
                ctx.personduties.Add(new personduty { person = w.person, name = "Úvazek", fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays, mealticketafterhours = 3 });
                w.door = new authentdevice { name = U("Dveře"), devicetechid = DeviceTechId.SW, toarea = w.area };
                ctx.authentdevices.Add(w.door);
                // After this call every key used by the tests (personid, areaid, activityid,
                // authentdeviceid) is set on the returned objects.
                ctx.SaveChanges();
                return w;
            }
        }

        /// <summary>
        /// Writes a chip authentication directly, as if the person entered the area doing the work
        /// at the given time. The request time and write time are both that time.
        /// </summary>
        static void Pass(World w, DateTime at)
        {
            using (var ctx = new CsbehereDbContext())
            {
                ctx.authentications.Add(new authentication { personid = w.person.personid, requesttime = at, toareaid = w.area.areaid, activityid = w.work.activityid, authtype = AuthType.Chip, dbwritetime = at });
                ctx.SaveChanges();
            }
        }

        /// <summary>
        /// One call on a new channel of the endpoint, signed in as the person if a nick is given.
        /// </summary>
        static T Call<T>(string endpoint, Func<ICSBeHereAccess, T> call, string nick = null, string secret = null)
        {
            // The endpoint name picks a client endpoint from the test config, either "Person" or
            // "Terminal".
            var factory = new ChannelFactory<ICSBeHereAccess>(endpoint);
            if (nick != null)
            {
                // Credentials must be set before CreateChannel. With no nick the channel stays
                // anonymous, which the Terminal endpoint accepts.
                factory.Credentials.UserName.UserName = B64(nick);
                factory.Credentials.UserName.Password = B64(secret);
            }
            try
            {
                // The factory is closed only after a successful call. On any exception Abort tears
                // the channel down without a graceful close, then rethrow passes the original
                // exception on to Assert.Throws.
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

        [Fact]
        public void S12_PersonSignsInAndGetsAnswersFromHisData()
        {
            var w = NewPerson("tajné heslo");
            using (var ctx = new CsbehereDbContext())
            {
                ctx.teams.Find(w.person.teamid).activities.Add(new activity { name = U("Pochůzka"), actcatid = w.work.actcatid, presencemode = PresenceMode.Level1active, passpresence = true });
                ctx.SaveChanges();
            }
            // Picks the moment halfway between midnight and now, in whole seconds. For example, at
            // 14:00:00 this is 50400 / 2 = 25200 seconds, so 07:00. The pass is then surely today
            // and in the past.
            var since = DateTime.Today.AddSeconds((int)(DateTime.Now - DateTime.Today).TotalSeconds / 2);
            Pass(w, since);
            var yesterday = DateTime.Today.AddDays(-1);

            // The times before and after bound the moment the server computed today's balance.
            // That balance must therefore fall between before − since and after − since, with one
            // second of slack each way.
            var before = DateTime.Now;
            var answers = Call("Person", cbha =>
            {
                // Both reads happen before NewPassPresence writes yesterday's presence on the same
                // channel. So the last operation is still today's Pass.
                cbha.GetLastOperation(out var time, out var area, out var activity, out var svgicon);
                cbha.GetBilance(out var previousdays, out var today);
                cbha.NewPassPresence(w.work.activityid, yesterday.AddHours(10), yesterday.AddHours(12), "Porada", w.area.areaid);
                // Everything is returned from one channel as a named tuple so the assertions can
                // run after the channel is closed.
                return (area, activity, svgicon, today, activities: cbha.MobileAppActivities(), yesterday: cbha.MyActivities(yesterday, yesterday), passes: cbha.PassAppActivities());
            }, w.person.nick, "tajné heslo");
            var after = DateTime.Now;

            // the last operation's time is not checked: Mono's WCF client reads nullable out
            // parameters as empty (the server sends them)
            Assert.Equal((w.area.name, w.work.name, Convert.ToBase64String(w.work.svgimage)), (answers.area, answers.activity, answers.svgicon));
            Assert.InRange(answers.today, before - since - TimeSpan.FromSeconds(1), after - since + TimeSpan.FromSeconds(1));
            Assert.Equal(new[] { w.work.name }, answers.activities.Select(a => a.caption));
            // PassAppActivities must return both team activities, including the second one that
            // MobileAppActivities leaves out.
            Assert.Equal(2, answers.passes.Length);
            // Single requires exactly one presence yesterday, the one NewPassPresence wrote with
            // its note and area.
            var presence = answers.yesterday.Presence.Single();
            Assert.Equal((w.work.activityid, yesterday.AddHours(10), yesterday.AddHours(12), "Porada", w.area.areaid), (presence.activityid, presence.processedfrom, presence.processedto, presence.note, presence.areaid));
        }

        [Fact]
        public void S2_WrongPasswordIsRefusedAndAnAnonymousCallerIsATerminal()
        {
            var w = NewPerson("heslo");

            // Any exception counts for the wrong password, so the type of refusal is not fixed.
            // The anonymous Terminal call then gets false for the same door.
            Assert.ThrowsAny<Exception>(() => Call("Person", cbha => cbha.TryPassSWDevice(w.door.authentdeviceid, AuthType.GuiButtons), w.person.nick, "jiné"));
            Assert.False(Call("Terminal", cbha => cbha.TryPassSWDevice(w.door.authentdeviceid, AuthType.GuiButtons)));
            // Neither call may have written an authentication for the person.
            using (var ctx = new CsbehereDbContext())
                Assert.False(ctx.authentications.Any(a => a.personid == w.person.personid));
        }

        /// <summary>
        /// Posts the body to a ThirdPartyAccess operation. The Basic header joins the Base64 nick
        /// and secret with ':' and Base64-encodes the pair again as ASCII. UploadString throws
        /// WebException on an error status, which the refusal test relies on.
        /// </summary>
        static string Json(string operation, string body, string nick, string secret)
        {
            using (var web = new System.Net.WebClient { Encoding = Encoding.UTF8 })
            {
                web.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                web.Headers[System.Net.HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(B64(nick) + ":" + B64(secret)));
                return web.UploadString("http://127.0.0.1:43534/ThirdPartyAccess/" + operation, body);
            }
        }

        /// <summary>
        /// Writes the JSON date form "\/Date(ms+0000)\/" using milliseconds since the Unix epoch
        /// after converting to UTC. For example, a UTC instant ten seconds after the epoch gives
        /// \/Date(10000+0000)\/.
        /// </summary>
        static string JsonDate(DateTime local) => $@"""\/Date({(long)(local.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalMilliseconds}+0000)\/""";

        [Fact]
        public void S12_JsonEndpointAnswersThePersonOfItsBasicCredentials()
        {
            var w = NewPerson("heslo");
            Pass(w, DateTime.Now.AddMinutes(-5));
            var from = DateTime.Today.AddDays(-1).AddHours(10);

            var last = Json("GetLastOperation", "{}", w.person.nick, "heslo");
            // Builds a two-hour presence starting at 10:00 yesterday. Only the note varies between
            // the accepted and the refused post.
            string presence(string note) => $@"{{""activityid"":{w.work.activityid},""fromdatetime"":{JsonDate(from)},""todatetime"":{JsonDate(from.AddHours(2))},""note"":""{note}"",""areaid"":{w.area.areaid}}}";
            Json("NewPassPresence", presence("Porada"), w.person.nick, "heslo");
            // The presence with the wrong secret must not be stored. Its response status is
            // checked below.
            var refused = Assert.Throws<System.Net.WebException>(() => Json("NewPassPresence", presence("Oběd"), w.person.nick, "jiné"));

            // The last operation's JSON must carry the area and activity fields next to each
            // other, in that order.
            Assert.Contains($@"""area"":""{w.area.name}"",""activity"":""{w.work.name}""", last);
            using (var ctx = new CsbehereDbContext())
                Assert.Equal(new[] { "Porada" }, ctx.authentications.Where(a => a.personid == w.person.personid && a.requesttime == from && a.activityid == w.work.activityid).Select(a => a.note).ToArray());
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, ((System.Net.HttpWebResponse)refused.Response).StatusCode);
        }

        [Fact]
        public void S5_WebPassesSwDeviceWithLoginTokenOnlyWhereThePersonMayGo()
        {
            var w = NewPerson("heslo");
            string token;
            authentdevice elsewhere;
            using (var ctx = new CsbehereDbContext())
            {
                // The token is generated and saved on a tracked person. The web client then sends
                // the token as its password instead of the real one.
                var person = ctx.persons.Find(w.person.personid);
                person.GenerateLoginToken();
                token = person.logintoken;
                // This SW device leads into a new area that no role of the person grants, so
                // passing it must be refused.
                elsewhere = new authentdevice { name = U("Sklad"), devicetechid = DeviceTechId.SW, toarea = new area { name = U("Sklad") } };
                ctx.authentdevices.Add(elsewhere);
                ctx.SaveChanges();
            }

            // The value Notified returns is asserted below to equal the id of the single
            // authentication written.
            var notified = ServerFixture.Notified(w.person.nick, "heslo", () =>
            {
                // The generated client takes its endpoint from its default config entry.
                var service = new CSBeHereAccessClient();
                service.ClientCredentials.UserName.UserName = B64(w.person.nick);
                service.ClientCredentials.UserName.Password = B64(token);
                Assert.True(service.TryPassSWDevice(w.door.authentdeviceid, AuthType.GuiButtons));
                Assert.False(service.TryPassSWDevice(elsewhere.authentdeviceid, AuthType.GuiButtons));
                service.Close();
            });

            using (var ctx = new CsbehereDbContext())
            {
                // Single proves the refused device wrote no authentication row. The accepted one
                // went to the granted area as a GUI-button pass.
                var pass = ctx.authentications.Single(a => a.personid == w.person.personid);
                Assert.Equal((w.area.areaid, AuthType.GuiButtons, notified), (pass.toareaid, pass.authtype, pass.authenticationid));
            }
        }

        [Fact]
        public void S6_TerminalButtonPassesAPersonsKey()
        {
            var w = NewPerson("heslo");
            terminal_buttons button;
            personkey key, loose;
            using (var ctx = new CsbehereDbContext())
            {
                // The button and its new terminal are inserted through the role's
                // roleterminalbutton, which allows it by the all-day schedule.
                button = new terminal_buttons { caption = "Příchod", terminal = new terminal { name = U("Terminál") } };
                var role = ctx.roles.Find(w.role.roleid);
                role.roleterminalbuttons.Add(new roleterminalbutton { terminal_buttons = button, accesstype = TerminalButtonAccessType.ButtonWeekSchedule, weekschedule = AllDay() });
                var cat = new personkeycat { name = U("Čip") };
                // The key belongs to the person. The loose key has no person, and each key's data
                // is 3 random bytes from a new Guid, so keys differ between runs.
                key = new personkey { personid = w.person.personid, personkeycat = cat };
                key.SetData(KeyTechId.wiegand26, Guid.NewGuid().ToByteArray().Take(3).ToArray());
                loose = new personkey { personkeycat = cat };
                loose.SetData(KeyTechId.wiegand26, Guid.NewGuid().ToByteArray().Take(3).ToArray());
                ctx.personkeys.Add(key);
                ctx.personkeys.Add(loose);
                ctx.SaveChanges();
            }

            bool passed = false;
            int authenticationid = 0;
            // Call returns the result and the out id as a tuple. That tuple is deconstructed into
            // the captured locals inside the action Notified runs.
            var notified = ServerFixture.Notified(w.person.nick, "heslo", () => (passed, authenticationid) = Call("Terminal", cbha => (cbha.TryPassTerminalButton(button.terminalbuttonid, key.personkeyid, out var id), id)));
            Assert.True(passed);
            Assert.Equal(authenticationid, notified);
            // A key with no owner must be refused.
            Assert.False(Call("Terminal", cbha => cbha.TryPassTerminalButton(button.terminalbuttonid, loose.personkeyid, out _)));

            using (var ctx = new CsbehereDbContext())
            {
                var pass = ctx.authentications.Single(a => a.personid == w.person.personid);
                Assert.Equal((authenticationid, button.terminalbuttonid, key.personkeyid), (pass.authenticationid, pass.terminalbuttonid, pass.personkeyid));
            }
        }

        /// <summary>
        /// Records only OnKick, through an event the test waits on. Every other notification is
        /// ignored.
        /// </summary>
        class Callback : ICSBeHereNotificationCallback
        {
            public readonly ManualResetEventSlim Kicked = new ManualResetEventSlim();
            public void OnAuthentication(int authenticationid) { }
            public void OnSignal(int signalid) { }
            public void OnDoorOpening(int dooropeningid) { }
            public void OnOther(string msg) { }
            public void OnKick() => Kicked.Set();
        }

        [Fact]
        public void S13_OpenNotificationSessionIsListedAndReached()
        {
            var callback = new Callback();
            // The InstanceContext wraps the callback object, so server calls on this duplex
            // channel of the "Notifications" endpoint land on it.
            var factory = new DuplexChannelFactory<ICSBeHereNotificationService>(new InstanceContext(callback), "Notifications");
            var session = factory.CreateChannel();
            var name = U("Recepce");
            session.OpenSession(name);
            // The session list must contain an entry that starts with this session's name followed
            // by " od ".
            Assert.Contains(session.CallbackInfos(), info => info.StartsWith(name + " od "));

            // KickAll reaches the open sessions, including this one. The callback gets up to ten
            // seconds to be called.
            session.KickAll();

            Assert.True(callback.Kicked.Wait(TimeSpan.FromSeconds(10)));
            factory.Close();
        }

        [Fact]
        public void S3_WithoutLicenceTheServerRefusesTheConnectionString()
        {
            // RefreshLicence runs first on the same channel. Without an activated licence, the
            // connection-string request must then fail with a licensing fault carrying the
            // expected message.
            var fault = Assert.Throws<FaultException<CsBeHereLicensingFault>>(() => Call("Terminal", cbha =>
            {
                cbha.RefreshLicence();
                return cbha.GetSqlConnectionString();
            }));
            Assert.Equal("Licence není aktivována.", fault.Detail.Message);
        }

        /// <summary>
        /// The desktop's start asks for its database as App.OnStartup does, before anyone signs in.
        /// </summary>
        [Fact]
        public void C1_WithoutLicenceTheDesktopGetsNoDatabase()
        {
            // The fault type here comes from the generated reference namespace, not from the
            // brironex alias at the top. The test expects that fault to reach the caller through
            // InvokeNoThrow.
            var fault = Assert.Throws<FaultException<CSBeHereSrvAccess.CSBeHereAccessReference.CsBeHereLicensingFault>>(() => Csbehere.ServerAccess.InvokeNoThrow(cbha => cbha.GetSqlConnectionString()));
            Assert.Equal("Licence není aktivována.", fault.Detail.Message);
        }

        [Fact]
        public void S10_BackupIsListedAndRestored()
        {
            var w = NewPerson("heslo");
            // Takes the newest backup by start date after asking for one.
            var backup = Call("Person", cbha =>
            {
                cbha.BackupDB();
                return cbha.GetAllBackups().OrderBy(b => b.BackupStartDate).Last();
            }, w.person.nick, "heslo");
            // The backup's description is shown as the failure message if the backup is faulted.
            Assert.False(backup.IsFaulted, backup.BackupDescription);
            int later;
            using (var ctx = new CsbehereDbContext())
            {
                // This area is added after the backup. The restore must remove it, while the
                // person saved before the backup stays.
                var area = ctx.areas.Add(new area { name = U("Přístavba") });
                ctx.SaveChanges();
                later = area.areaid;
            }

            // The lambda returns 0 only because Call needs a result type.
            Call("Person", cbha => { cbha.RestoreDB(backup.FullPath, backup.Position); return 0; }, w.person.nick, "heslo");

            using (var ctx = new CsbehereDbContext())
            {
                Assert.True(ctx.persons.Any(p => p.personid == w.person.personid));
                Assert.False(ctx.areas.Any(a => a.areaid == later));
            }
        }

        [Fact]
        public void S11_NetworkSimulationSwitchesToSwingingAndBack()
        {
            // A swinging setting with two minutes on and one minute off, so its values can be
            // compared after the round trip.
            var swinging = new SimulationSettings { Type = SimulationSettings.SimulationType.NetworkSwinging, OnTime = TimeSpan.FromMinutes(2), OffTime = TimeSpan.FromMinutes(1) };

            // Setting, reading, resetting to Normal and reading again all happen in one call. The
            // server is therefore back in Normal mode before the assertions run.
            var (during, after) = Call("Terminal", cbha =>
            {
                cbha.SimulateNetworkConditions(swinging);
                var now = cbha.GetSimulatedNetworkConditions();
                cbha.SimulateNetworkConditions(new SimulationSettings { Type = SimulationSettings.SimulationType.Normal });
                return (now, cbha.GetSimulatedNetworkConditions());
            });

            Assert.Equal((swinging.Type, swinging.OnTime, swinging.OffTime), (during.Type, during.OnTime, during.OffTime));
            Assert.Equal(SimulationSettings.SimulationType.Normal, after.Type);
        }
    }
}
