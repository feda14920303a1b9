using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using brironex.Scheduling;
using CSBeHereEFModel;
using MilaLio.Scheduling;
using Quartz;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    /// <summary>
    /// Quartz on the test database (section quartz of App.config, store in 006's quartz.sql tables),
    /// running jobs through the server's JobFactory, as the server's start does.
    /// </summary>
    public class SchedulerFixture : IDisposable
    {
        public SchedulerFixture()
        {
            QuartzScheduler.BuildScheduler((NameValueCollection)ConfigurationManager.GetSection("quartz"), CsbehereDbContext.SqlConnectionString);
            QuartzScheduler.Current.JobFactory = new JobFactory();
            QuartzScheduler.Current.Start().Wait();
        }

        public void Dispose() => QuartzScheduler.Current.Shutdown(true).Wait();
    }

    /// <summary>
    /// Jobs J1–J12: each is stored as the desktop's scheduler module stores it (a durable Quartz job
    /// of the job's type named by a new scheduledjob's id, its JobDataMap of texts, trigger "0"),
    /// runs on the server's scheduler against a stand-in of its outside system, and writes its
    /// executioninfo.
    /// </summary>
    [Collection("Database")]
    public partial class JobTests : IClassFixture<SchedulerFixture>
    {
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static executioninfo Run(Type jobtype, params (string name, object value)[] parameters)
        {
            var info = Execute(jobtype, parameters);
            Assert.True(info.success, info.result + Environment.NewLine + info.exceptionlog?.exceptionlog1);
            return info;
        }

        static executioninfo Execute(Type jobtype, params (string name, object value)[] parameters)
        {
            var job = new scheduledjob { friendlyname = jobtype.Name };
            using (var ctx = new CsbehereDbContext())
            {
                ctx.scheduledjobs.Add(job);
                ctx.SaveChanges();
            }
            var map = new JobDataMap();
            foreach (var (name, value) in parameters)
                map.Put(name, value?.ToString() ?? "");
            var qjob = JobBuilder.Create(jobtype)
                .WithIdentity(job.scheduledjobid.ToString(), QuartzScheduler.DefaultGroupName)
                .StoreDurably(true)
                .SetJobData(map)
                .Build();
            // J9's database of its own numbers its scheduled jobs from 1 again.
            QuartzScheduler.Current.DeleteJob(qjob.Key).Wait();
            QuartzScheduler.Current.ScheduleJob(qjob, TriggerBuilder.Create().StartNow().WithIdentity("0", qjob.Key.Name).Build()).Wait();
            for (var until = DateTime.Now.AddMinutes(2); DateTime.Now < until; Thread.Sleep(200))
            {
                using (var ctx = new CsbehereDbContext())
                {
                    var info = ctx.executioninfoes.Include(e => e.exceptionlog).SingleOrDefault(e => e.scheduledjobid == job.scheduledjobid);
                    if (info != null)
                        return info;
                }
            }
            throw new TimeoutException(jobtype.Name + " did not run");
        }

        static team NewTeam(CsbehereDbContext ctx, string name) =>
            ctx.teams.Add(new team { name = U(name), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } });

        static persidset NewPersidset(CsbehereDbContext ctx) => ctx.persidsets.Add(new persidset { name = U("Čísla") });

        /// <summary>
        /// The people of the numbering set, with their team, class, chips and external ids.
        /// </summary>
        static person[] People(CsbehereDbContext ctx, int persidsetid) =>
            ctx.persids.Where(p => p.persidsetid == persidsetid).Select(p => p.person)
                .Include(p => p.team).Include(p => p.persongroup).Include(p => p.personkeys).Include(p => p.persids).ToArray();

        static string ExtId(person p, int persidsetid) => p.persids.Single(i => i.persidsetid == persidsetid).persid1;

        /// <summary>
        /// A default key category for imported chips.
        /// </summary>
        static void EnsureGlobals(CsbehereDbContext ctx)
        {
            if (!ctx.csbehereglobals.Any())
                ctx.csbehereglobals.Add(new csbehereglobal { personkeycat = new personkeycat { name = "Čip" } });
        }

        /// <summary>
        /// A person of the numbering set with a pass into an area an hour ago and one out of it
        /// now, both not exported yet; returns the passes' ids.
        /// </summary>
        static int[] PersonWithPasses(CsbehereDbContext ctx, int persidsetid, string extid)
        {
            var person = new person { firstname = "Petr", lastname = U("Dvořák"), nick = U("pd"), passwordsalt = "", passwordhash = new byte[0], team = NewTeam(ctx, "Žáci") };
            person.persids.Add(new persid { persidsetid = persidsetid, persid1 = extid, ismain = true });
            var area = new area { name = U("Škola") };
            var passes = new[]
            {
                new authentication { person = person, requesttime = DateTime.Now.AddHours(-1), area = area, authtype = AuthType.SW_Card, dbwritetime = DateTime.Now },
                new authentication { person = person, requesttime = DateTime.Now.AddMinutes(-1), authtype = AuthType.SW_Card, dbwritetime = DateTime.Now }
            };
            ctx.authentications.AddRange(passes);
            ctx.SaveChanges();
            return passes.Select(a => a.authenticationid).ToArray();
        }

        static bool Exported(int[] authenticationids)
        {
            using (var ctx = new CsbehereDbContext())
                return ctx.authentications.Where(a => authenticationids.Contains(a.authenticationid)).All(a => a.authenticationexportid != null);
        }
    }
}
