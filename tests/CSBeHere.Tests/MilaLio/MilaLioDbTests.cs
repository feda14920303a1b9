/*
 * These xUnit tests run the shared logic against the database through CsbehereDbContext's default
 * connection. Helpers create the rows each test needs: a person with a duty, team, rounding rule
 * and activities, or a persid set with a team. Pass writes passes as authentication rows. Each
 * step opens its own context, so the logic under test reads what earlier steps saved rather than
 * entities a context is still tracking. The Database collection keeps xUnit from running these
 * tests in parallel with others in that collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CSBeHereEFModel;
using Csbehere.Properties;
using Csbehere.Utils;
using ImportExportLib;
using MilaLio;
using MilaLio.CommonControls;
using MilaLio.Data;
using MilaLio.Modules;
using MilaLio.Utils;
using Xunit;

namespace CSBeHere.Tests.MilaLio
{
    /// <summary>
    /// Jobs M1-M7 through the shared logic, on the database (CsbehereDbContext's default
    /// connection). Every test makes its own people, so the tests leave each other alone.
    /// </summary>
    [Collection("Database")]
    public class MilaLioDbTests
    {
        /// <summary>
        /// A fixed day in March 2024. It falls after the duty's start of 1 Jan 2024 and inside the
        /// month that M2 and M7 select.
        /// </summary>
        static readonly DateTime Day = new DateTime(2024, 3, 4);

        /// <summary>
        /// Appends a space and the first 8 of the 32 hex digits of a new GUID, for example "Test
        /// 3f9c0a1b". Names then differ on every call, so rows from other tests or earlier runs in
        /// the same database are not matched by name.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Holds the entities NewPerson saved. After SaveChanges their generated ids are filled in,
        /// and tests read those ids in later contexts.
        /// </summary>
        class World
        {
            public person person;
            public personduty duty;
            public team team;
            public area area;
            public activity work;
            public activity pause;
            public activity vacation;
        }

        /// <summary>
        /// A person with one duty from 2024, in a team whose rounding is 15 minutes with a 30 minute
        /// pause after 6 hours.
        /// </summary>
        static World NewPerson(PresenceMode workmode = PresenceMode.Level1active)
        {
            // Adding the duty also adds everything reachable through its navigation properties:
            // person, team, rounding rule, pause activity and category. The area, vacation and
            // work activities hang off nothing in that graph, so they are added explicitly.
            using (var ctx = new CsbehereDbContext())
            {
                var cat = new activitycategory { name = U("Test") };
                var w = new World
                {
                    work = new activity { name = U("Práce"), activitycategory = cat, presencemode = workmode, passpresence = true, normalordering = 1 },
                    pause = new activity { name = U("Přestávka"), activitycategory = cat, presencemode = PresenceMode.NonRelevant, normalordering = 2 },
                    vacation = new activity { name = U("Dovolená"), activitycategory = cat, presencemode = PresenceMode.Vacation, blockpresence = true, fundmanagement = true, normalordering = 3 },
                    area = new area { name = U("Budova") }
                };
                // Start and end are rounded to 15 minutes, and a 30 minute pause of the pause
                // activity is inserted after 6 hours. In M1, entry 7:52 rounds to 8:00, exit 16:07
                // rounds to 16:00, and the pause falls at 8:00 + 6 h = 14:00.
                var wtr = new worktimerounding
                {
                    name = U("Zaokrouhlení"),
                    roundstart = TimeSpan.FromMinutes(15),
                    roundend = TimeSpan.FromMinutes(15),
                    createpause_after = TimeSpan.FromHours(6),
                    createpause_length = TimeSpan.FromMinutes(30),
                    activity = w.pause
                };
                w.team = new team { name = U("Zaměstnanci"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = wtr };
                w.person = new person { firstname = "Jan", lastname = U("Novák"), nick = U("jn"), passwordsalt = "", passwordhash = new byte[0], team = w.team };
                // With 8 hours a day and a meal ticket after 3 hours, M3 converts vacation day
                // fractions to hours and M7 counts one ticket.
                w.duty = new personduty { person = w.person, name = "Úvazek", fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays, mealticketafterhours = 3 };
                ctx.personduties.Add(w.duty);
                ctx.areas.Add(w.area);
                ctx.activities.Add(w.vacation);
                ctx.activities.Add(w.work);
                ctx.SaveChanges();
                return w;
            }
        }

        /// <summary>
        /// Writes one authentication row in its own context. A set toareaid marks an entry into the
        /// person's area and null marks an exit. The optional activity is stored with the pass, and
        /// the request and write times are both the given moment.
        /// </summary>
        static void Pass(World w, DateTime at, bool entry, activity act = null)
        {
            using (var ctx = new CsbehereDbContext())
            {
                ctx.authentications.Add(new authentication
                {
                    personid = w.person.personid,
                    requesttime = at,
                    toareaid = entry ? w.area.areaid : (int?)null,
                    activityid = act?.activityid,
                    authtype = AuthType.Chip,
                    dbwritetime = at
                });
                ctx.SaveChanges();
            }
        }

        [Fact]
        public void M1_DayOfPassesGivesRoundedPresenceWithPause()
        {
            var w = NewPerson();
            Pass(w, Day.AddHours(7).AddMinutes(52), true, w.work);
            Pass(w, Day.AddHours(16).AddMinutes(7), false);

            using (var ctx = new CsbehereDbContext())
            {
                // The computer covers one day and only this person, so leftover rows from other
                // tests do not affect the result.
                var pc = new PresenceComputer(ctx, Day, Day.AddDays(1), new[] { w.person.personid });
                // Single asserts exactly one person row and exactly one presence, with its
                // generated pauses.
                var (rp, pauses) = pc.presencesandpauses.Single().presences.Single();

                Assert.Equal((Day.AddHours(8), Day.AddHours(16)), (rp.roundedfrom.Value, rp.roundedto.Value));
                var pause = pauses.Single();
                Assert.Equal((Day.AddHours(14), Day.AddHours(14).AddMinutes(30), w.pause.activityid), (pause.From, pause.To, pause.Activity.activityid));

                var row = pc.FindPresenceAndPauses()[w.person.personid].Single();
                // 8:00 to 16:00 is 8 h, minus the 30 minute pause, giving 7.5 h net within the
                // day.
                Assert.Equal(TimeSpan.FromHours(7.5), row.GetNetIncludedLengthInInterval(new Interval(Day, Day.AddDays(1))));
                // Rounding the 7:52 entry up to 8:00 accounts for the 8 minutes.
                Assert.Equal(TimeSpan.FromMinutes(8), row.StartRounding.Length);
                Assert.Empty(pc.GetNotAuthPersons());
            }
        }

        /// <summary>
        /// Subclass of MonthSaldosBase with the view hooks stubbed out. Confirmation always answers
        /// yes, messages are collected for assertions, and the columns and people view stay empty.
        /// It exposes the protected Compute, SaveMonthSums and UnsaveMonthSums.
        /// </summary>
        class Saldos : MonthSaldosBase
        {
            public Saldos() : base(null) { }
            public List<string> Messages = new List<string>();
            protected override bool ConfirmUnsaveMonthSums(int cnttodelete, int cntduties) => true;
            protected override void Message(string message) => Messages.Add(message);
            protected override bool CanSwitchView() => true;
            protected override void Clean() { }
            protected override void InitCheckedPeople(IEnumerable<person> persons) { }
            protected override ICollection<person> GetCheckedPeople() => new List<person>();
            protected override void SetDynamicColumns(IEnumerable<ColumnDefLib> columns) { }
            protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act) => Enumerable.Empty<ColumnDefLib>();
            protected override ColumnDefLib CreateActivityTemplate_End(activity act) => null;
            protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Fund(activity act) => Enumerable.Empty<ColumnDefLib>();
            protected override ICollectionView CreatePeopleView(IEnumerable<personstat> persons) => null;
            public void Run() => Compute();
            public void Save(IEnumerable<personstat> s) => SaveMonthSums(s);
            public void Unsave(List<personstat> s) => UnsaveMonthSums(s);
        }

        [Fact]
        public void M2_MonthSaldosComputeSaveAndUnsave()
        {
            var w = NewPerson();
            Pass(w, Day.AddHours(8), true, w.work);
            Pass(w, Day.AddHours(17), false);
            // Computes the saldos for March 2024, the month that contains Day.
            var saldos = new Saldos { SelectedMonth = new DateTime(2024, 3, 1) };

            saldos.Run();
            var stat = saldos.Persons.Single(ps => ps.person.personid == w.person.personid);
            // 8:00 to 17:00 is 9 h. The team's rule takes a 30 minute pause after 6 h, which
            // leaves 8.5 h; both times already sit on quarter hours.
            Assert.Equal(TimeSpan.FromHours(8.5), stat.balance);
            Assert.Null(stat.startminutes);
            stat.startminutes = 60;
            // endminutes follows from startminutes plus the balance in minutes: 60 + 8.5 × 60 =
            // 570.
            Assert.Equal(60 + 510, stat.endminutes);
            saldos.Save(new[] { stat });

            // A fresh Compute must read the saved start and end back from the database rather than
            // leave startminutes null.
            saldos.Run();
            stat = saldos.Persons.Single(ps => ps.person.personid == w.person.personid);
            Assert.Equal((60, 570), (stat.startminutes.Value, stat.endminutes.Value));

            // The first unsave deletes the duty's month sum rows. The second finds none and
            // reports Labels.SaldaNenalezena as the only message.
            saldos.Unsave(new List<personstat> { stat });
            using (var ctx = new CsbehereDbContext())
                Assert.False(ctx.persondutymonthworksums.Any(s => s.persondutyid == w.duty.persondutyid));
            saldos.Unsave(new List<personstat> { stat });
            Assert.Equal(new[] { Labels.SaldaNenalezena }, saldos.Messages);
        }

        [Fact]
        public void M3_ActivityFundCountsUsedAndPlannedVacation()
        {
            var w = NewPerson();
            using (var ctx = new CsbehereDbContext())
            {
                // A 160 hour first-year fund for the vacation activity. A full day on Day and a
                // half day two weeks later are booked against it.
                ctx.persondutyactivities.Add(new persondutyactivity { persondutyid = w.duty.persondutyid, activityid = w.vacation.activityid, firstyearfund = 160, nextyearfund = 160 });
                ctx.vacations.Add(new vacation { persondutyid = w.duty.persondutyid, activityid = w.vacation.activityid, datefrom = Day, dateto = Day, timefrom = 0, timeto = 1, createdat = Day });
                ctx.vacations.Add(new vacation { persondutyid = w.duty.persondutyid, activityid = w.vacation.activityid, datefrom = Day.AddDays(14), dateto = Day.AddDays(14), timefrom = 0, timeto = 0.5m, createdat = Day });
                ctx.SaveChanges();
            }

            using (var ctx = new CsbehereDbContext())
            {
                // The year 2024 is evaluated with Day + 7 as the reference date, so the vacation
                // on Day lies before it and the one on Day + 14 after it.
                var v = new ActivityFundComputer(ctx, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), Day.AddDays(7), new[] { w.person.personid }).Compute().Single();

                // At 8 h a day, the past full day counts as 8 h used and the future half day as 4
                // h planned. The fund is then 160 − 8 = 152 h today and 152 − 4 = 148 h after the
                // plan.
                Assert.Equal(TimeSpan.FromHours(8), v.lastdays_ts);
                Assert.Equal(TimeSpan.FromHours(4), v.planned_ts);
                Assert.Equal(TimeSpan.FromHours(152), v.fundtodayearly_ts);
                Assert.Equal(TimeSpan.FromHours(148), v.futurefundyearly_ts);
            }
        }

        /// <summary>
        /// Reuses the single globals row or creates one with a key category. It enables wiegand26
        /// so such keys can be imported, then creates a fresh persid set and team and returns their
        /// generated ids. SingleOrDefault throws if the table holds more than one globals row.
        /// </summary>
        static (int persidsetid, int teamid) NewPersidSet()
        {
            using (var ctx = new CsbehereDbContext())
            {
                var globals = ctx.csbehereglobals.SingleOrDefault() ?? ctx.csbehereglobals.Add(new csbehereglobal { personkeycat = new personkeycat { name = "Čip" } });
                globals.allowwiegand26 = true;
                var set = ctx.persidsets.Add(new persidset { name = U("Škola") });
                var team = ctx.teams.Add(new team { name = U("Žáci"), teamshiftmodelid = TeamShiftModel.Constant });
                ctx.SaveChanges();
                return (set.persidsetid, team.teamid);
            }
        }

        /// <summary>
        /// Takes the first n of a new GUID's 16 bytes, so n must not exceed 16.
        /// </summary>
        static byte[] RandomBytes(int n) => Guid.NewGuid().ToByteArray().Take(n).ToArray();

        [Fact]
        public void M4_ImportCreatesUpdatesAndRefusesAChipClash()
        {
            var (setid, teamid) = NewPersidSet();
            var chip = RandomBytes(3);
            var group = U("1.A");
            var a = new Import.SimplePerson { ID = U("a"), FirstName = "Eva", LastName = "Malá", Group = group, TeamId = teamid, Keys = new[] { new Import.keyinfo(KeyTechId.wiegand26, chip, "čip Evy") } };
            // a Mifare UID ending with Eva's three bytes reads the same on a wiegand26 reader
            var b = new Import.SimplePerson { ID = U("b"), FirstName = "Petr", LastName = "Velký", Group = group, TeamId = teamid, Keys = new[] { new Import.keyinfo(KeyTechId.mifareuid, RandomBytes(4).Concat(chip).ToArray(), "čip Petra") } };

            // Both people are new in the set, so the import adds two. Petr's key clashes with
            // Eva's chip and is skipped with a log entry, while Petr himself is still imported.
            var log = Import.ImportPeople(new[] { a, b }, new Import.ImportOptions(), setid, null, null, Import.MissingCourseHandlingStrategy.Create, false);

            Assert.Equal("Celkem přidáno: 2", log.Summary);
            Assert.Contains(log.LogEntries, e => e.StartsWith("Osobě Velký Petr nebude importován čip"));
            using (var ctx = new CsbehereDbContext())
            {
                // People are found through their persid in this set, the import ID, not through
                // their names.
                var eva = ctx.persids.Single(p => p.persidsetid == setid && p.persid1 == a.ID).person;
                Assert.Equal(group, eva.persongroup.name);
                Assert.Single(eva.personkeys);
                Assert.Empty(ctx.persids.Single(p => p.persidsetid == setid && p.persid1 == b.ID).person.personkeys);
            }

            // Importing the same ID with a new surname updates the existing person, so the summary
            // counts a change instead of an addition.
            a.LastName = "Malá-Nová";
            log = Import.ImportPeople(new[] { a }, new Import.ImportOptions(), setid, null, null, Import.MissingCourseHandlingStrategy.Create, false);

            Assert.Equal("Celkem změněno: 1", log.Summary);
            using (var ctx = new CsbehereDbContext())
                Assert.Equal("Malá-Nová", ctx.persids.Single(p => p.persidsetid == setid && p.persid1 == a.ID).person.lastname);
        }

        [Fact]
        public void M5_ExportQueriesAndMarksPasses()
        {
            var w = NewPerson();
            var (setid, _) = NewPersidSet();
            using (var ctx = new CsbehereDbContext())
            {
                // Gives the person the main ID "E77" in the set, and the export reports passes
                // under that ID.
                ctx.persids.Add(new persid { persidsetid = setid, personid = w.person.personid, persid1 = "E77", ismain = true });
                ctx.SaveChanges();
            }
            Pass(w, Day.AddHours(8), true);
            Pass(w, Day.AddHours(15), false);

            using (var ctx = new CsbehereDbContext())
            {
                // Ordering by time puts the 8:00 entry before the 15:00 exit to match the expected
                // pairs.
                var auths = PresenceExport.QueryAuthentications(ctx, setid, Day, Day.AddDays(1)).OrderBy(a => a.Time).ToList();

                Assert.Equal(new[] { ("E77", true, "Softwarový přístup"), ("E77", false, "Softwarový přístup") }, auths.Select(a => (a.PersonID, a.IsEntry, a.GatewayID)));
                // Marking returns the count of marked passes, 2 here. The next query then finds
                // nothing, so passes already marked are left out of later exports.
                Assert.Equal(2, PresenceExport.MarkAuthenticationsAsExported(ctx, auths.Select(a => a.AuthenticationID).ToList(), null));
            }
            using (var ctx = new CsbehereDbContext())
                Assert.Empty(PresenceExport.QueryAuthentications(ctx, setid, Day, Day.AddDays(1)));
        }

        /// <summary>
        /// Records a two-hour presence from fromhour through the context's setpresence with change
        /// type N. It returns the person's change with the highest id, taken as the one just
        /// created.
        /// </summary>
        static worktimechange NewChange(World w, int fromhour)
        {
            using (var ctx = new CsbehereDbContext())
            {
                ctx.setpresence(w.person.personid, w.person.personid, w.duty.persondutyid, w.area.areaid, w.work.activityid, Day.AddHours(fromhour), Day.AddHours(fromhour + 2), (short)WorkTimeChangeType.N, "");
                return ctx.worktimechanges.Where(c => c.personid == w.person.personid).OrderByDescending(c => c.worktimechangeid).First();
            }
        }

        [Fact]
        public void M6_CancelLastUndoesTheLastChangeButNotAnAuthorizedOne()
        {
            var w = NewPerson();
            var first = NewChange(w, 8);

            using (var ctx = new CsbehereDbContext())
            {
                // An unauthorized change can be cancelled: the call returns true, gives no message
                // and deletes the row.
                Assert.True(MyWorkTimeChangesUtils.CancelLast(ctx, first, w.person.personid, out var text, out var caption));
                Assert.Null(text);
                Assert.False(ctx.worktimechanges.Any(c => c.worktimechangeid == first.worktimechangeid));
            }

            var second = NewChange(w, 10);
            using (var ctx = new CsbehereDbContext())
                ctx.TestAndAuthorizePresences(new[] { second.worktimechangeid }, new int[0], null);
            using (var ctx = new CsbehereDbContext())
            {
                Assert.False(MyWorkTimeChangesUtils.CancelLast(ctx, second, w.person.personid, out var text, out var caption));
                Assert.Equal(("Změna pracovní doby je už autorizována.", "Úprava zamítnuta"), (text, caption));
                Assert.True(ctx.worktimechanges.Any(c => c.worktimechangeid == second.worktimechangeid));
            }
        }

        /// <summary>
        /// Subclass of ReportForWagesBase with property change notification stubbed out. It exposes
        /// the protected PrepareSums and Reportdata.
        /// </summary>
        class Wages : ReportForWagesBase
        {
            protected override void RaisePropertyChanged(string name = null) { }
            public (List<Sum>, PresenceComputer, DateTime) Prepare(int[] ids) => PrepareSums(ids);
            public List<reportitem> Items(PresenceComputer pc, List<Sum> sums) => Reportdata(pc, sums);
        }

        [Fact]
        public void M7_ReportForWagesSumsTheMonth()
        {
            var w = NewPerson(PresenceMode.Normal);
            Pass(w, Day.AddHours(8), true, w.work);
            Pass(w, Day.AddHours(16), false);
            Pass(w, Day.AddDays(1).AddHours(8), true, w.work);
            Pass(w, Day.AddDays(1).AddHours(10), false);
            var wages = new Wages { DisplayDate = new DateTime(2024, 3, 1) };

            var (sums, pc, _) = wages.Prepare(new[] { w.person.personid });
            var text = wages.Items(pc, sums).Single().activityname;

            // 10 h of work at 8 h a day is one day, all of it over the (empty) shift plan
            Assert.Equal(1, sums.Single().Mealtickets);
            // Day one's 8 h pass the duty's 3 h meal ticket limit and day two's 2 h do not, so one
            // ticket is counted. The text reports 0 worked days and 1 overtime day, and ends with
            // the meal tickets.
            Assert.StartsWith(string.Format(Labels.Odpracoval_0_Dni, 0), text);
            Assert.Contains(", " + string.Format(Labels._0_DniPrescas, 1), text);
            Assert.EndsWith(", " + Labels.Stravenky + " 1", text);
        }
    }
}
