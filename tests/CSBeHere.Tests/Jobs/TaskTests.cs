/*
 * Runs each of the server's periodic tasks in turn against the database, with an SMTP receiver, a
 * bug tracker receiver and the server's UDP listener started first and stopped in the finally
 * block. One context seeds the rows every task should act on. RunUntil then shortens a task's
 * period, starts it, polls a condition through Until and pauses the task whatever happens, so no
 * two tasks run at once. Between tasks the test checks database rows, captured mail and filed
 * bugs, and at the end it switches the network simulation on and off.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using brironex;
using brironex.Scheduling;
using brironex.Scheduling.Tasks;
using CSBeHereEFModel;
using OutsideHosts;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    /// <summary>
    /// J13: the server's periodic tasks, each started as the server starts it but with a period of
    /// a moment, one after another (Mono's configuration is not safe for reading on several
    /// threads at once), until it has done its work.
    /// </summary>
    [Collection("Database")]
    public class TaskTests
    {
        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so seeded names differ from rows left in
        /// the shared database by earlier runs; for example U("Import") gives "Import" plus a space
        /// and 8 hex digits.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        static void Until(Func<bool> done, string what)
        {
            // Polls done every 100 ms until a deadline one minute after the first call. The
            // condition is tested before the deadline, so a condition met just in time still
            // passes. The what text becomes the TimeoutException message.
            for (var until = DateTime.Now.AddMinutes(1); !done(); Thread.Sleep(100))
                if (DateTime.Now > until)
                    throw new TimeoutException(what);
        }

        static void RunUntil(AScheduledTask task, Func<bool> done)
        {
            // The period is set before TryStart, so runs follow each other within 100 ms instead
            // of the task's normal interval.
            task.ExecutionPeriod = TimeSpan.FromMilliseconds(100);
            task.TryStart();
            try
            {
                Until(done, task.GetType().Name);
            }
            finally
            {
                // Pause runs in finally, so a task that timed out is stopped before the next
                // RunUntil starts another; the tasks are meant to run strictly one after another.
                task.Pause();
            }
        }

        static bool Exists<T>(Func<CsbehereDbContext, IQueryable<T>> query)
        {
            // A fresh context on every poll reads the current rows rather than entities cached by
            // an earlier context; the result is true when the query yields any row.
            using (var ctx = new CsbehereDbContext())
                return query(ctx).Any();
        }

        [Fact]
        public void J13_PeriodicTasks()
        {
            var smtp = new SmtpStandIn();
            var bugtracker = new BugTrackerStandIn();
            int port;
            // Binding port 0 lets the OS choose a free loopback port. The socket is disposed at
            // once, and the number is reused for both the SMTP receiver and the server's UDP
            // listener.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            smtp.Start(port);
            // The bug tracker receiver takes the port of the configured BugTrackerUrl, so the
            // server's reports reach it with the configuration unchanged.
            bugtracker.Start(new Uri(ConfigurationManager.AppSettings["BugTrackerUrl"]).Port);
            LantavexCommunication.StartListener(new IPEndPoint(IPAddress.Loopback, port));
            try
            {
                // Forty days back: the cleanup tasks should delete rows this old and keep the
                // current ones, as the assertions after them check.
                DateTime old = DateTime.Now.AddDays(-40);
                int vacationid, oldrun, newrun, oldpacket;
                // U's space is replaced by a dot so each address is one token, unique to this run;
                // assertions on recipients then match only this test's mail.
                string boss = U("vedouci").Replace(' ', '.') + "@skola.cz", admin = U("spravce").Replace(' ', '.') + "@skola.cz";
                var serial = Guid.NewGuid().ToByteArray().Take(4).ToArray();
                using (var ctx = new CsbehereDbContext())
                {
                    // Reuses the single SMTP settings row or adds one; SingleOrDefault throws if
                    // there are several. Host and port are then pointed at the local receiver so
                    // every mail the tasks send is captured.
                    var smtpsetting = ctx.smtpsettings.SingleOrDefault() ?? ctx.smtpsettings.Add(new smtpsetting { fromaddress = "csbehere@example.cz", fromname = "CSBeHere" });
                    (smtpsetting.host, smtpsetting.port, smtpsetting.enablessl, smtpsetting.username) = ("127.0.0.1", port, false, null);

                    // the manager may change the employee's vacations
                    var team = new team { name = U("Zaměstnanci"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };
                    // The employee is not added to a set directly; it is saved through the duty
                    // and the role links that reference it.
                    var employee = new person { firstname = "Jana", lastname = U("Nová"), nick = U("jn"), team = team };
                    var manager = ctx.persons.Add(new person { firstname = "Karel", lastname = U("Vedoucí"), nick = U("kv"), team = team });
                    manager.personmails.Add(new personmail { mail = boss });
                    var staff = new role { name = U("Zaměstnanci"), accesscontroltype = AccessControlLevel.ReadOnly };
                    var managers = new role { name = U("Vedoucí"), accesscontroltype = AccessControlLevel.ReadOnly };
                    employee.roles.Add(staff);
                    manager.roles.Add(managers);
                    // The managers' role gets the vacation-editing relation to the staff role,
                    // which is the link by which the vacation is expected to reach the manager's
                    // address boss.
                    ctx.roleroles.Add(new rolerole { masterrole = managers, relatedrole = staff, relationtype = RelationType.roleroleVacationEditing });
                    var duty = ctx.personduties.Add(new personduty { person = employee, name = "Úvazek", fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays });
                    // A vacation a week ahead whose activity blocks presence; its id, known only
                    // after SaveChanges, is how the mail log row is found later.
                    var vacation = ctx.vacations.Add(new vacation
                    {
                        personduty = duty, datefrom = DateTime.Today.AddDays(7), dateto = DateTime.Today.AddDays(8), timefrom = 0, timeto = 1, createdat = DateTime.Now,
                        activity = new activity { name = U("Dovolená"), activitycategory = new activitycategory { name = U("Nepřítomnost") }, presencemode = PresenceMode.Vacation, blockpresence = true }
                    });

                    var job = new scheduledjob { friendlyname = U("Import") };
                    // One job with a run forty days old and a current one: JobHistoryCleanup
                    // should delete only the old run.
                    var oldinfo = ctx.executioninfoes.Add(new executioninfo { scheduledjob = job, start = old, finish = old, success = true });
                    var newinfo = ctx.executioninfoes.Add(new executioninfo { scheduledjob = job, start = DateTime.Now, finish = DateTime.Now, success = true });
                    var packet = ctx.udpdata_received.Add(new udpdata_received { dt = old, ip = new byte[] { 127, 0, 0, 1 }, port = 1, data = new byte[1] });

                    // The controller is flagged to report missing SD data and non-response to
                    // admin, which NotRespondingControllers later acts on.
                    ctx.controllers.Add(new controller { name = U("Vrátnice"), serialnr = serial, reportmissingsdemail = admin, reportnotresponding = true, notifyifoffline = true });
                    // Ids are read after SaveChanges, once the database has assigned them.
                    ctx.SaveChanges();
                    (vacationid, oldrun, newrun, oldpacket) = (vacation.vacationid, oldinfo.executioninfoid, newinfo.executioninfoid, packet.id);
                }

                RunUntil(new UdpDataCleanup(), () => !Exists(ctx => ctx.udpdata_received.Where(u => u.id == oldpacket)));
                RunUntil(new JobHistoryCleanup(), () => !Exists(ctx => ctx.executioninfoes.Where(e => e.executioninfoid == oldrun)));
                // Checked only after the cleanup has deleted the old run, so keeping the new one
                // is proved rather than raced.
                Assert.True(Exists(ctx => ctx.executioninfoes.Where(e => e.executioninfoid == newrun)));

                RunUntil(new VacationNotifications(), () => Exists(ctx => ctx.personmaillog_blockpresence.Where(l => l.vacationid == vacationid)));
                using (var ctx = new CsbehereDbContext())
                    Assert.Null(ctx.personmaillog_blockpresence.Single(l => l.vacationid == vacationid).senderror);
                // Messages is locked as in the poll condition below, so this read does not overlap
                // other code that locks the list.
                lock (smtp.Messages)
                    Assert.Single(smtp.Messages, m => m.To.SequenceEqual(new[] { boss }));

                // a controller of the database that last sent ten minutes ago
                RunUntil(new ControllerInfosRefresh(), () => LantavexCommunication.GetAllControllersInfos().Any(c => c.serialnr.SequenceEqual(serial)));
                var ci = LantavexCommunication.GetAllControllersInfos().Single(c => c.serialnr.SequenceEqual(serial));
                (ci.lastmsgtime, ci.IsResponding_Lantavex, ci.IsResponding_Mail) = (DateTime.Now.AddMinutes(-10), true, true);
                // Both locks are taken in the same order on each poll, and the wait ends only when
                // a bug exists and a mail to admin has arrived.
                RunUntil(new NotRespondingControllers(), () => { lock (bugtracker) lock (smtp.Messages) return bugtracker.Bugs.Any() && smtp.Messages.Any(m => m.To.Contains(admin)); });
                // The serial appears in BitConverter form; bytes 0A 1B 2C 3D read "0A-1B-2C-3D".
                Assert.Contains(BitConverter.ToString(serial), bugtracker.Bugs.Single()["short_desc"]);
                Assert.False(ci.IsResponding_Lantavex || ci.IsResponding_Mail);

                // the network simulation swings the network on and off by its periods
                var simulation = NetworkSimulation.Instance;
                // With 100 ms on and 100 ms off, the two Until calls see IsConnected both true and
                // false, which shows the simulation toggles.
                simulation.SetSimulationMode(new SimulationSettings { Type = SimulationSettings.SimulationType.NetworkSwinging, OnTime = TimeSpan.FromMilliseconds(100), OffTime = TimeSpan.FromMilliseconds(100) });
                Until(() => simulation.IsConnected, "NetworkSimulation on");
                Until(() => !simulation.IsConnected, "NetworkSimulation off");
                // Normal mode must leave the network connected again for later code.
                simulation.SetSimulationMode(new SimulationSettings { Type = SimulationSettings.SimulationType.Normal });
                Assert.True(simulation.IsConnected);
            }
            finally
            {
                // Stops the listener and both receivers even when an assertion failed, so their
                // ports are released.
                LantavexCommunication.StopListeners();
                smtp.Stop();
                bugtracker.Stop();
            }
        }
    }
}
