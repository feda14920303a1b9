/*
 * Calls the database's access, attendance and vacation procedures and table functions through the
 * context wrappers, on people, roles, areas, devices and schedules that each test creates and
 * saves first. D1 covers access decisions by role, key form and time, and the door openings,
 * passes and signals the write procedures leave behind. The D2 tests cover computed passes,
 * shifts, vacation blocks and lengths, and the life cycle of work-time changes under authorization
 * rights. D3 covers the vacation notification queue, change and deletion tracking, clean-up
 * procedures and holiday import. Results are checked against rows read back from the database, so
 * they test the procedures' side effects and not the context's tracked objects.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Linq;
using CSBeHereEFModel;
using MilaLio.Modules;
using Xunit;

namespace CSBeHere.Tests.Database
{
    /// <summary>
    /// The database procedures and functions (jobs D1-D3) through the CsbehereDbContext wrappers the
    /// programs call, on data each test makes.
    /// </summary>
    [Collection("Database")]
    public class ProcedureTests
    {
        /// <summary>
        /// A Monday. Times are hour offsets from it, and both the Monday-only office schedule and
        /// the team's Mon-Fri shifts depend on that.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2025, 3, 3);

        /// <summary>
        /// Adds 8 hex digits from a new GUID so names stay unique across tests and runs on the same
        /// database.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The first n of a new GUID's 16 bytes, used as random key data and controller serials.
        /// Any n above 16 still yields only 16 bytes.
        /// </summary>
        static byte[] RandomBytes(int n) => Guid.NewGuid().ToByteArray().Take(n).ToArray();

        /// <summary>
        /// Without a team argument, the person gets a new team with its own rounding. Passing a
        /// team lets the person share that team's week schedule.
        /// </summary>
        static person NewPerson(CsbehereDbContext ctx, team team = null)
        {
            var p = new person { firstname = "Petr", lastname = U("Svoboda"), nick = U("ps"), team = team ?? new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } } };
            ctx.persons.Add(p);
            return p;
        }

        /// <summary>
        /// A week schedule with one shift on the days given, from..to (a "to" not after "from" is the
        /// next day's).
        /// </summary>
        static weekschedule NewSchedule(TimeSpan from, TimeSpan to, decimal hours, params EnumDay[] days)
        {
            // Each listed day gets one shift with only fromtime and totime set. Calling it with 0
            // to 0 and 24 hours gives the all-day shift that D1 uses.
            var ws = new weekschedule { name = U("Rozvrh") };
            foreach (var d in days)
                ws.shifts.Add(new shift { weekday = d, fromtime = from, totime = to, hours = hours });
            return ws;
        }

        /// <summary>
        /// All seven weekdays, for the building's all-day schedule.
        /// </summary>
        static readonly EnumDay[] AllDays = { EnumDay.Mo, EnumDay.Tu, EnumDay.We, EnumDay.Th, EnumDay.Fr, EnumDay.Sa, EnumDay.Su };

        [Fact]
        public void D1_AccessByRightsAndTimeAndWhatItWrites()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var building = new area { name = U("Budova") };
                var office = new area { name = U("Kancelář") };
                var role = new role { name = U("Zaměstnanec"), accesscontroltype = AccessControlLevel.Level2 };
                // The building is open every day from 0:00 to 0:00 (24 hours). This lets the
                // canaccessnow checks pass whatever the real time is.
                role.roleareas.Add(new rolearea { area = building, accesstype = AreaAccessType.AreaWeekSchedule, weekschedule = NewSchedule(TimeSpan.Zero, TimeSpan.Zero, 24, AllDays) });
                // The office is open on Mondays 8-16 only. It is checked with canaccessat at fixed
                // times, never against the current clock.
                role.roleareas.Add(new rolearea { area = office, accesstype = AreaAccessType.AreaWeekSchedule, weekschedule = NewSchedule(TimeSpan.FromHours(8), TimeSpan.FromHours(16), 8, EnumDay.Mo) });
                var employee = NewPerson(ctx);
                employee.roles.Add(role);
                // The visitor gets no role, so he has no right to any area.
                var visitor = NewPerson(ctx);
                var cat = new personkeycat { name = U("Čip") };
                var employeekey = new personkey { person = employee, personkeycat = cat };
                // The employee's key is stored in descriptor form. The wiegand26 and fullem
                // properties then give the two forms that the two canaccessnow wrappers take.
                employeekey.SetData(KeyTechId.descriptor, RandomBytes(5));
                var visitorkey = new personkey { person = visitor, personkeycat = cat };
                // The visitor's key holds just 3 bytes, in wiegand26 form.
                visitorkey.SetData(KeyTechId.wiegand26, RandomBytes(3));
                ctx.personkeys.Add(employeekey);
                ctx.personkeys.Add(visitorkey);
                var serial = RandomBytes(4);
                var controller = new controller { name = U("Vchod"), serialnr = serial };
                // The reader's keybinarydata1 is the controller serial followed by the byte 1. The
                // write procedures receive the serial and this value as separate arguments.
                var entrance = new authentdevice { name = U("Vstup"), devicetechid = DeviceTechId.WIEGAND_26, keybinarydata1 = serial.Concat(new byte[] { 1 }).ToArray(), controller = controller, toarea = building };
                // A software door with no controller. Only canaccessat is asked about it.
                var officedoor = new authentdevice { name = U("Kancelář"), devicetechid = DeviceTechId.SW, toarea = office };
                ctx.authentdevices.Add(entrance);
                ctx.authentdevices.Add(officedoor);
                ctx.SaveChanges();

                // the full EM chip reads as its last 3 bytes on a wiegand26 reader; the shift of the
                // building lasts the whole day, the office is open on Mondays 8-16 only
                Assert.Equal(CanAccessResult.AccessGranted, ctx.canaccessnow_wiegand26(DeviceTechId.WIEGAND_26, entrance.keybinarydata1, employeekey.wiegand26));
                Assert.Equal(CanAccessResult.AccessGranted, ctx.canaccessnow_fullem(DeviceTechId.WIEGAND_26, entrance.keybinarydata1, employeekey.fullem));
                // The visitor's key is known but he has no role, so access is denied. The next
                // line shows that a key unknown to the database is denied as well.
                Assert.Equal(CanAccessResult.AccessDenied, ctx.canaccessnow_wiegand26(DeviceTechId.WIEGAND_26, entrance.keybinarydata1, visitorkey.wiegand26));
                Assert.Equal(CanAccessResult.AccessDenied, ctx.canaccessnow_wiegand26(DeviceTechId.WIEGAND_26, entrance.keybinarydata1, RandomBytes(3)));
                // Monday 10:00 is inside 8-16, Monday 17:00 is after it, and Tuesday 10:00 falls
                // on a day with no office shift.
                Assert.Equal(new[] { true, false, false }, new[] { Monday.AddHours(10), Monday.AddHours(17), Monday.AddDays(1).AddHours(10) }
                    .Select(t => ctx.canaccessat(t, officedoor.authentdeviceid, employee.personid)));

                // A granted read writes both a door opening and a pass. The pass takes its person
                // and key from the key data, its area from the device's toarea, and its type as
                // Chip.
                var granted = ctx.writewiegand26access(DeviceTechId.WIEGAND_26, serial, entrance.keybinarydata1, employeekey.wiegand26, true, Monday.AddHours(8), Monday.AddHours(8), 0, 0, null, new byte[] { 7 });
                var pass = ctx.authentications.Single(a => a.authenticationid == granted.authenticationid);
                // Compares all five fields at once as tuples, so any mismatch shows the whole set.
                Assert.Equal((employee.personid, employeekey.personkeyid, building.areaid, entrance.authentdeviceid, AuthType.Chip), (pass.personid, pass.personkeyid, pass.toareaid, pass.authentdeviceid, pass.authtype));
                var refused = ctx.writewiegand26access(DeviceTechId.WIEGAND_26, serial, entrance.keybinarydata1, visitorkey.wiegand26, false, Monday.AddHours(9), Monday.AddHours(9), 0, 0, null, null);
                // A refused read writes no pass, so authenticationid is null. Its door opening id
                // is still set and is used below.
                Assert.Null(refused.authenticationid);
                // a door opening is written either way, a refused one with a negative person here
                Assert.Equal(new[] { employee.personid, -visitor.personid },
                    ctx.Database.SqlQuery<int>("select case when accepted then personid else -personid end from dbo.dooropenings where dooropeningid in (@p0, @p1) order by dooropeningid", granted.dooropening.Value, refused.dooropening.Value));

                // someone in the building without the right to enter: his chip read there only signals
                ctx.writeswaccess(entrance.authentdeviceid, AuthType.SW_Card, visitor.personid, true, DateTime.Now, DateTime.Now);
                // The software pass just written for the visitor turns the earlier AccessDenied
                // for the same key into SignalOnly.
                Assert.Equal(CanAccessResult.SignalOnly, ctx.canaccessnow_wiegand26(DeviceTechId.WIEGAND_26, entrance.keybinarydata1, visitorkey.wiegand26));
                // Returns the new signal's id. The signal row resolves the visitor's key back to
                // his person.
                int signalid = ctx.writewiegand26signal(DeviceTechId.WIEGAND_26, serial, entrance.keybinarydata1, visitorkey.wiegand26, DateTime.Now, DateTime.Now, 0, 0, null, null);
                Assert.Equal(visitor.personid, ctx.signals.Single(s => s.signalid == signalid).personid);
            }
        }

        /// <summary>
        /// Builds a person whose team works 6-14 on Monday to Friday, with an 8-hour day and
        /// 40-hour week duty that starts before Monday, plus an area and a Normal activity.
        /// Everything is saved so that area and activity ids can be set directly as foreign keys.
        /// </summary>
        static (person person, personduty duty, area area, activity work) NewEmployee(CsbehereDbContext ctx)
        {
            var team = new team { name = U("Dílna"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") }, weekschedule = NewSchedule(TimeSpan.FromHours(6), TimeSpan.FromHours(14), 8, EnumDay.Mo, EnumDay.Tu, EnumDay.We, EnumDay.Th, EnumDay.Fr) };
            var p = NewPerson(ctx, team);
            var duty = new personduty { person = p, name = "Úvazek", fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays };
            ctx.personduties.Add(duty);
            var area = new area { name = U("Dílna") };
            var work = new activity { name = U("Práce"), activitycategory = new activitycategory { name = U("Docházka") }, presencemode = PresenceMode.Normal };
            ctx.areas.Add(area);
            ctx.activities.Add(work);
            ctx.SaveChanges();
            return (p, duty, area, work);
        }

        [Fact]
        public void D2_PassesOfARangeShiftsAndBlocksOfTheWeekSchedule()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var (p, duty, area, work) = NewEmployee(ctx);
                var vacation = new activity { name = U("Dovolená"), activitycategory = work.activitycategory, presencemode = PresenceMode.Vacation };
                // A vacation from Wednesday (Monday+2) to Sunday (Monday+6). The length calls
                // below pass the same range with 0.5 and 1.
                ctx.vacations.Add(new vacation { personduty = duty, activity = vacation, datefrom = Monday.AddDays(2), timefrom = 0, dateto = Monday.AddDays(6), timeto = 1, createdat = Monday });
                // Passes at Sunday 20:00 (-4), Monday 6:00 with no area, and Tuesday 6:00 (30).
                // Only the first and last carry the area.
                foreach (var (hours, entry) in new[] { (-4, true), (6, false), (30, true) })
                    ctx.authentications.Add(new authentication { person = p, requesttime = Monday.AddHours(hours), toareaid = entry ? area.areaid : (int?)null, authtype = AuthType.Chip, dbwritetime = Monday });
                ctx.SaveChanges();

                // Monday's pass, with the last one before and the first one after the day
                Assert.Equal(new[] { -4, 6, 30 }, ctx.computeauthentications(Monday, Monday.AddDays(1)).Where(a => a.personid == p.personid).OrderBy(a => a.requesttime).ToList()
                    .Select(a => (int)(a.requesttime - Monday).TotalHours));
                // Monday's real shift is the team schedule's 6-14, 8 hours, tied to the person's
                // duty.
                var shift = ctx.computepersonshiftsreal(Monday, Monday.AddDays(1)).Single(s => s.personid == p.personid);
                Assert.Equal((Monday.AddHours(6), Monday.AddHours(14), 8m, duty.persondutyid), (shift.mindatetimefrom.Value, shift.maxdatetimeto.Value, shift.hours.Value, shift.persondutyid));
                // Monday..Monday+7 holds five instances, one for each of the schedule's Mon-Fri
                // days.
                Assert.Equal(5, ctx.computeshiftinstances(Monday, Monday.AddDays(7)).Count(s => s.weekscheduleid == p.team.weekscheduleid));

                // the vacation from Wednesday to Sunday takes the shifts of Wednesday to Friday
                var blocks = ctx.computeblockpresence(Monday, Monday.AddDays(6)).Where(b => b.personid == p.personid).OrderBy(b => b.datetimefrom).ToList();
                // Each blocked day starts at the shift's 6:00. Saturday and Sunday have no shift
                // and therefore no block.
                Assert.Equal(new[] { Monday.AddDays(2).AddHours(6), Monday.AddDays(3).AddHours(6), Monday.AddDays(4).AddHours(6) }, blocks.Select(b => b.datetimefrom));
                Assert.All(blocks, b => Assert.Equal(TimeSpan.FromHours(8), b.datetimeto - b.datetimefrom));
                // 20 hours is 2.5 days at the duty's 8 day hours, so the days and hours results
                // agree.
                Assert.Equal(2.5, ctx.vacationlength_days(duty.persondutyid, Monday.AddDays(2), Monday.AddDays(6), 0.5m, 1));
                Assert.Equal(20, ctx.vacationlength_hours(duty.persondutyid, Monday.AddDays(2), Monday.AddDays(6), 0.5m, 1));
            }
        }

        [Fact]
        public void D2_WorkTimeChangesAreAuthorizedByRightsAndAnAuthorizedOneIsNotUndone()
        {
            // The ids are copied out so the second context works from the database alone.
            int personid, bossid, areaid, workid;
            using (var ctx = new CsbehereDbContext())
            {
                var (p, duty, area, work) = NewEmployee(ctx);
                var staff = new role { name = U("Dělníci"), accesscontroltype = AccessControlLevel.ReadOnly };
                var chiefs = new role { name = U("Mistři"), accesscontroltype = AccessControlLevel.ReadOnly };
                chiefs.roleroles.Add(new rolerole { relatedrole = staff, relationtype = RelationType.roleroleAuthenticationsEditing });
                p.roles.Add(staff);
                var boss = NewPerson(ctx);
                boss.roles.Add(chiefs);
                // A 6:00 pass into the area with the activity and a 14:00 pass with no area give
                // the starting passes [6, -14].
                ctx.authentications.Add(new authentication { person = p, requesttime = Monday.AddHours(6), toareaid = area.areaid, activityid = work.activityid, authtype = AuthType.Chip, dbwritetime = Monday });
                ctx.authentications.Add(new authentication { person = p, requesttime = Monday.AddHours(14), authtype = AuthType.Chip, dbwritetime = Monday });
                ctx.SaveChanges();
                (personid, bossid, areaid, workid) = (p.personid, boss.personid, area.areaid, work.activityid);
            }
            // Turns each effective pass into hours from Monday, negated when the pass has no area;
            // e.g. [6, -9, 11, -14]. The context is a parameter so the function works in the later
            // block.
            int[] Hours(CsbehereDbContext ctx) => ctx.effauthentications.Where(a => a.personid == personid).OrderBy(a => a.requesttime).ToList()
                .Select(a => (int)(a.requesttime - Monday).TotalHours * (a.toareaid == null ? -1 : 1)).ToArray();

            using (var ctx = new CsbehereDbContext())
            {
                // his own change (a doctor's visit 9-11) waits for an authorization; undone, the passes are back
                ctx.setpresence(personid, personid, null, null, null, Monday.AddHours(9), Monday.AddHours(11), (short)WorkTimeChangeType.N, "lékař");
                // The 9-11 change shows in the effective passes at once: a pass without area at 9
                // and one back into an area at 11 split the 6-14 presence.
                Assert.Equal(new[] { 6, -9, 11, -14 }, Hours(ctx));
                var own = ctx.worktimechanges.Single(w => w.personid == personid);
                // The person changed his own time, so no authorization is attached.
                Assert.Null(own.presauthid);
                // deletelastworktimechange returns the id of the removed change. Once nothing is
                // left to undo it returns null, as the check after the next one shows.
                Assert.Equal(own.worktimechangeid, ctx.deletelastworktimechange(personid));
                Assert.Equal(new[] { 6, -14 }, Hours(ctx));
                Assert.Null(ctx.deletelastworktimechange(personid));

                // the boss's change is authorized at once: the person may neither undo nor alter it
                ctx.setpresence(bossid, personid, null, areaid, workid, Monday.AddHours(14), Monday.AddHours(16), (short)WorkTimeChangeType.N, null);
                // 14-16 extends the presence, so the pass without area moves from 14 to 16.
                Assert.Equal(new[] { 6, 14, -16 }, Hours(ctx));
                var ex = Assert.ThrowsAny<Exception>(() => ctx.deletelastworktimechange(personid));
                // The failure is recognized through the helper that inspects the exception, not by
                // its type.
                Assert.True(PresenceAlreadyAuthorizedException.IsExceptionAlreadyAuthorizedException(ex));
                // A new own change for 15-16 overlaps the authorized 14-16 and fails the same way.
                ex = Assert.ThrowsAny<Exception>(() => ctx.setpresence(personid, personid, null, null, null, Monday.AddHours(15), Monday.AddHours(16), (short)WorkTimeChangeType.F, null));
                Assert.True(PresenceAlreadyAuthorizedException.IsExceptionAlreadyAuthorizedException(ex));

                // deleting a presence (a change of the system itself) takes its pass back
                var six = Monday.AddHours(6);
                // The 6:00 pass is found by its exact requesttime, and its id is passed with no
                // person and NormalEdit.
                ctx.deletepresence(null, ctx.effauthentications.Single(a => a.personid == personid && a.requesttime == six).authenticationid, WorkTimeChangeType.NormalEdit);
                Assert.Equal(new[] { 14, -16 }, Hours(ctx));

                // the boss authorizes the person's own change
                ctx.setpresence(personid, personid, null, areaid, workid, Monday.AddHours(31), Monday.AddHours(39), (short)WorkTimeChangeType.N, null);
                // This is the only change without presauthid, because the first own change was
                // undone and the boss's change is authorized.
                var change = ctx.worktimechanges.Where(w => w.personid == personid && w.presauthid == null).Select(w => w.worktimechangeid).Single();
                // Authorizes the listed change ids as the boss, with an empty second list. The
                // change then points to an authorization made by bossid.
                ctx.TestAndAuthorizePresences(new[] { change }, new int[0], bossid);
                Assert.Equal(bossid, ctx.worktimechanges.Where(w => w.worktimechangeid == change).Select(w => w.presauth.authorizedby).Single());
            }
        }

        [Fact]
        public void D3_VacationChangesNotificationsAndCleanUps()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var (p, duty, _, work) = NewEmployee(ctx);
                var boss = NewPerson(ctx);
                var keeping = new role { name = U("Učitelé"), accesscontroltype = AccessControlLevel.ReadOnly };
                // The role keeps vacations that fall in a fixed interval. The kept vacation lies
                // inside it.
                keeping.role_keepvacationintervals.Add(new role_keepvacationintervals { keepvacationsfrom = new DateTime(2024, 7, 1), keepvacationsto = new DateTime(2024, 8, 31) });
                p.roles.Add(keeping);
                // Adds a one-day vacation on the given day for the duty. DbSet.Add returns the
                // entity, so the test can keep a handle on it.
                vacation Vacation(DateTime day, presenceauthorization auth = null) =>
                    ctx.vacations.Add(new vacation { personduty = duty, activity = work, datefrom = day, timefrom = 0, dateto = day, timeto = 1, createdat = Monday, presauth = auth });
                var past = Vacation(Monday);
                var kept = Vacation(new DateTime(2024, 7, 15));
                // 30 days after the real current date, so this vacation has not yet begun when the
                // tests run.
                var future = Vacation(DateTime.Today.AddDays(30));
                // The only vacation created already authorized, by the boss.
                var authorized = Vacation(Monday.AddDays(1), new presenceauthorization { authorizedat = Monday, person = boss });
                var removed = Vacation(Monday.AddDays(2));
                ctx.SaveChanges();

                // the notification job works off the new vacations waiting for an authorization
                var notified = new HashSet<int>();
                // The loop ends only when the output parameter comes back as DBNull. Each id it
                // gets is recorded and then committed as finished.
                while (true)
                {
                    var id = new ObjectParameter("vacationid", typeof(int));
                    ctx.startvacationnotification(id);
                    if (id.Value is DBNull)
                        break;
                    notified.Add((int)id.Value);
                    ctx.commitvacationnotification_finished((int)id.Value);
                }
                // Superset and not equality, because unauthorized vacations from other tests in
                // the same database may be queued too. The authorized one must never appear.
                Assert.Superset(new HashSet<int> { past.vacationid, kept.vacationid, future.vacationid, removed.vacationid }, notified);
                Assert.DoesNotContain(authorized.vacationid, notified);

                // the database records who changed and who removed a vacation
                ctx.RemoveVacation(removed, boss.personid);
                future.note = "změna";
                ctx.SaveChanges();
                // After only the note is changed and saved, lastchangedby is expected to be the
                // boss.
                Assert.Equal(boss.personid, ctx.vacations.Where(v => v.vacationid == future.vacationid).Select(v => v.lastchangedby).Single());
                Assert.Equal(boss.personid, ctx.Database.SqlQuery<int>("select deletedby from dbo.deletedvacations where vacationid = @p0", removed.vacationid).Single());

                // Of this duty's vacations, only kept, future and authorized survive. The past
                // unauthorized one is deleted.
                ctx.deleteunauthorizedvacations();
                Assert.Equal(new[] { kept.vacationid, future.vacationid, authorized.vacationid }.OrderBy(i => i),
                    ctx.vacations.Where(v => v.persondutyid == duty.persondutyid).Select(v => v.vacationid).OrderBy(i => i).ToList());

                var job = new scheduledjob { friendlyname = U("Import") };
                // One run on Monday and one at the current time for the same job.
                ctx.executioninfoes.Add(new executioninfo { scheduledjob = job, start = Monday, finish = Monday, success = true });
                var recent = ctx.executioninfoes.Add(new executioninfo { scheduledjob = job, start = DateTime.Now, finish = DateTime.Now, success = true });
                ctx.SaveChanges();
                // At least one row goes, and the Monday run must be among them, because only the
                // recent run remains for this job.
                Assert.True(ctx.deletejobhistory(30) >= 1);
                Assert.Equal(new[] { recent.executioninfoid }, ctx.executioninfoes.Where(e => e.scheduledjobid == job.scheduledjobid).Select(e => e.executioninfoid).ToList());

                // A vacation-mode activity flagged holidays1 with normalordering at int.MinValue.
                // The last check expects imported holidays to get this activity.
                var holidays = ctx.activities.Add(new activity { name = U("Svátek"), activitycategory = work.activitycategory, presencemode = PresenceMode.Vacation, holidays1 = true, normalordering = int.MinValue });
                var newyear = new DateTime(2031, 1, 1);
                ctx.externalholidays.Add(new externalholiday { id = U("cz"), dt = newyear, name = "Nový rok" });
                ctx.SaveChanges();
                // Copies the external holiday into the holidays table, matched below by its date.
                ctx.importexternalholidays();
                Assert.Equal(holidays.activityid, ctx.holidays.Single(h => h.dt == newyear).activityid);
            }
        }
    }
}
