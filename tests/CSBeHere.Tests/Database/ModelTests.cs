/*
 * Round-trips model entities through the database and checks what the model and its database views
 * and functions derive from them: navigations, effective passes and person states, each person's
 * last pass taken in a single query, the software door-opening procedure, and shift instances
 * built from a week schedule. Every test makes its own rows and suffixes names with U, so tests in
 * the shared Database collection do not clash on names with each other or with rows left by
 * earlier runs. Only the first test reads in a second context, so its checks see what the database
 * returns and not objects the first context still tracks.
 */
using System;
using System.Data.Entity;
using System.Linq;
using CSBeHereEFModel;
using Xunit;

namespace CSBeHere.Tests.Database
{
    /// <summary>
    /// The EF model on the database as the programs open it: new CsbehereDbContext() on the
    /// connection string set through CsbehereDbContext.SqlConnectionString (DatabaseFixture).
    /// </summary>
    [Collection("Database")]
    public class ModelTests
    {
        /// <summary>
        /// Every time in the tests is an offset from this day. It is a Monday, so the Mo and Tu
        /// shifts in ShiftInstancesComposeWithTheModel fall on Day and Day+1.
        /// </summary>
        static readonly DateTime Day = new DateTime(2024, 3, 4);

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, e.g. U("jd") gives "jd 1a2b3c4d". Names
        /// stay distinct across tests and runs, and the checks use StartsWith on the readable part.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Adds an unsaved person with a new team and rounding. No id exists until the caller's
        /// SaveChanges inserts the whole graph.
        /// </summary>
        static person NewPerson(CsbehereDbContext ctx)
        {
            var p = new person { firstname = "Jana", lastname = U("Dvořáková"), nick = U("jd"), team = new team { name = U("Třída"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } } };
            ctx.persons.Add(p);
            return p;
        }

        [Fact]
        public void EntitiesAreWrittenAndReadWithTheirNavigations()
        {
            int personid;
            using (var ctx = new CsbehereDbContext())
            {
                var p = NewPerson(ctx);
                var work = new activity { name = U("Práce"), activitycategory = new activitycategory { name = U("Docházka") }, presencemode = PresenceMode.Level1active };
                // Added through the person's collection, so EF fills in the duty's person key on
                // save.
                p.personduties.Add(new personduty { name = "Úvazek", fromdate = Day, weekhours = 40, reportingtype = ReportingType.ReportingWithCountInDays });
                p.roles.Add(new role { name = U("Vrátný"), accesscontroltype = AccessControlLevel.Level2, swdooropening = true });
                // A single SaveChanges inserts the person, team, activity, category, area and pass
                // in dependency order.
                ctx.authentications.Add(new authentication { person = p, activity = work, area = new area { name = U("Budova") }, requesttime = Day.AddHours(8), authtype = AuthType.SW_Card_Manual, dbwritetime = Day.AddHours(8) });
                ctx.SaveChanges();
                // The database assigns personid only on SaveChanges. It is the only value carried
                // into the second context.
                personid = p.personid;
            }
            // A fresh context starts with an empty cache. Navigations that are not in Include,
            // such as personduties and roles, load from the database when first touched, so this
            // context must still be open.
            using (var ctx = new CsbehereDbContext())
            {
                var p = ctx.persons.Include(x => x.team).Single(x => x.personid == personid);
                Assert.StartsWith("Třída", p.team.name);
                Assert.Equal(40, p.personduties.Single().weekhours);
                var role = p.roles.Single();
                // Same instance, because the context's identity map returns the person it already
                // tracks when the role's persons collection loads.
                Assert.Same(p, role.persons.Single());
                Assert.True(p.person_allroles.Single().swdooropening);
                var auth = ctx.authentications.Single(a => a.personid == personid);
                Assert.Equal(PresenceMode.Level1active, auth.activity.presencemode);
                Assert.StartsWith("Budova", auth.area.name);
                // The single pass written above must be the person's only effective pass.
                Assert.Equal(auth.authenticationid, p.effauthentications.Single().authenticationid);
                // The person state row must report the area that the pass led into.
                Assert.Equal(auth.toareaid, ctx.personstates.Single(ps => ps.personid == personid).toareaid);
            }
        }

        [Fact]
        public void LastPassOfEachPersonComesInOneQueryWithApply()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var p = NewPerson(ctx);
                // The hours are inserted out of order, so the winner must come from requesttime
                // and not from insert order. The note keeps the hour so the chosen pass can be
                // told apart.
                foreach (var h in new[] { 8, 16, 12 })
                    ctx.authentications.Add(new authentication { person = p, requesttime = Day.AddHours(h), authtype = AuthType.Chip, dbwritetime = Day, note = h.ToString() });
                ctx.SaveChanges();

                // Projects each person with a FirstOrDefault over a navigation. EF turns this into
                // one SQL query with a correlated subquery per person row.
                var q = ctx.persons.Where(x => x.personid == p.personid)
                    .Select(x => new { x, lastauth = x.effauthentications.OrderByDescending(a => a.requesttime).FirstOrDefault() });
                Assert.Equal("16", q.Single().lastauth.note);
            }
        }

        [Fact]
        public void SoftwareDoorOpeningIsWrittenByTheProcedure()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var p = NewPerson(ctx);
                var c = new controller { name = U("Vchod"), serialnr = new byte[] { 1, 2, 3, 4 } };
                ctx.controllers.Add(c);
                ctx.SaveChanges();

                // Returns the id of the new door opening, which is checked by reading the row back
                // with its controller, accepted flag and person.
                int id = ctx.writeswdooropen(c.controllerid, p.personid, true, Day.AddHours(7), Day.AddHours(7).AddSeconds(1));
                Assert.True(id > 0);
                Assert.Equal(p.personid, ctx.dooropenings.Where(d => d.dooropeningid == id && d.controller.controllerid == c.controllerid && d.accepted).Select(d => d.person.personid).Single());
                // A second call with no person and no times still writes a row. Its id is expected
                // to be the next identity value, id + 1.
                Assert.Equal(id + 1, ctx.writeswdooropen(c.controllerid, null, false, null, null));
            }
        }

        [Fact]
        public void ShiftInstancesComposeWithTheModel()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var ws = new weekschedule { name = U("Ranní") };
                // The Monday shift runs 7-15, and minfromtime 7:00 becomes the instance's
                // mindatetimefrom.
                ws.shifts.Add(new shift { weekday = EnumDay.Mo, minfromtime = TimeSpan.FromHours(7), maxfromtime = TimeSpan.FromHours(8), standardfromtime = TimeSpan.FromHours(7), mintotime = TimeSpan.FromHours(15), maxtotime = TimeSpan.FromHours(16), hours = 8 });
                // A Tuesday night shift whose to-times (6:00) come before its from-time (22:00).
                // Its instance therefore ends on Wednesday at 6:00, which the check on shifts[1]
                // confirms.
                ws.shifts.Add(new shift { weekday = EnumDay.Tu, minfromtime = TimeSpan.FromHours(22), maxfromtime = TimeSpan.FromHours(22), standardfromtime = TimeSpan.FromHours(22), mintotime = TimeSpan.FromHours(6), maxtotime = TimeSpan.FromHours(6), hours = 8 });
                ctx.weekschedules.Add(ws);
                ctx.SaveChanges();

                // computeshiftinstances is a table function that composes with LINQ. The join
                // keeps only this schedule, found by its unique name. Day..Day+14 covers two
                // weeks, so each weekday shift appears twice.
                var shifts = (from s in ctx.computeshiftinstances(Day, Day.AddDays(14))
                              join w in ctx.weekschedules on s.weekscheduleid equals w.weekscheduleid
                              where w.name == ws.name
                              orderby s.mindatetimefrom
                              select s).ToList();
                // In order: Monday 7:00, Tuesday 22:00, next Monday (Day+7) 7:00 and next Tuesday
                // (Day+8) 22:00.
                Assert.Equal(new DateTime?[] { Day.AddHours(7), Day.AddDays(1).AddHours(22), Day.AddDays(7).AddHours(7), Day.AddDays(8).AddHours(22) }, shifts.Select(s => s.mindatetimefrom));
                Assert.Equal(Day.AddDays(2).AddHours(6), shifts[1].maxdatetimeto);
            }
        }
    }
}
