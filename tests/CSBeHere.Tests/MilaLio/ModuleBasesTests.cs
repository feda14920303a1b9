/*
 * Tests of the shared module base classes run against the real database. Helpers build activities,
 * teams, people with a duty and chip passes, and give every name a random suffix. Small nested
 * subclasses open each base's protected members, either with empty overrides or by recording what
 * the base asks for. Each test saves its rows in one context and then drives the base class, which
 * reads the database on its own. Some tests open later contexts to check what was persisted.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using CSBeHere.Tests.Database;
using CSBeHereEFModel;
using CSBeHereEFPlus;
using Csbehere.Utils;
using Microsoft.Reporting.WinForms;
using MilaLio.CommonControls;
using MilaLio.Const;
using MilaLio.Modules;
using MilaLio.SpecificControls;
using Xunit;

namespace CSBeHere.Tests.MilaLio
{
    /// <summary>
    /// The rules of the module bases that the web's models and the desktop's VMs derive from, on
    /// the database. Every test makes its own people.
    /// </summary>
    [Collection("Database")]
    public class ModuleBasesTests
    {
        /// <summary>
        /// A Monday used as the first day of the week by B3 to B6. B3 and B6 also select the month
        /// it falls in.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2024, 3, 4);

        /// <summary>
        /// Appends a space and the first eight hex digits of a new GUID, so rows from repeated runs
        /// on the same database can be told apart.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// A vacation-mode activity blocks presence and does not pass. Every other mode passes and
        /// does not block. Each call also creates a new category for the activity.
        /// </summary>
        static activity NewActivity(PresenceMode mode) =>
            new activity { name = U("Aktivita"), activitycategory = new activitycategory { name = U("Test") }, presencemode = mode, blockpresence = mode == PresenceMode.Vacation, passpresence = mode != PresenceMode.Vacation };

        /// <summary>
        /// A person of team, with a duty from 2024 (none when withduty is false).
        /// </summary>
        static person NewPerson(CsbehereDbContext ctx, team team, bool withduty = true)
        {
            // DbSet.Add returns the entity it tracks, so the duty below can point at it before
            // anything is saved. The salt and hash are empty because nothing here logs this person
            // in.
            var p = ctx.persons.Add(new person { firstname = "Jana", lastname = U("Dvořáková"), nick = U("jd"), passwordsalt = "", passwordhash = new byte[0], team = team });
            // The duty starts on the first day of the year the tests use and has 8 day hours. B3's
            // half-day rule measures against those hours, and B6's full-day vacation row is 8
            // hours long because of them.
            if (withduty)
                ctx.personduties.Add(new personduty { person = p, name = U("Úvazek"), fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays });
            // Nothing is saved here; the caller's SaveChanges inserts the person, the duty and the
            // team through their navigation properties.
            return p;
        }

        /// <summary>
        /// The team is not added to any context. It is inserted together with the first person
        /// saved with it. The schedule is optional and is used by B4.
        /// </summary>
        static team NewTeam(weekschedule schedule = null) =>
            new team { name = U("Kancelář"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") }, weekschedule = schedule };

        /// <summary>
        /// A null area means a leave. The area and activity ids are read from the entities, so
        /// those entities must already be saved; this is why each test calls SaveChanges before
        /// Pass. The request time and the database write time are the same.
        /// </summary>
        static void Pass(CsbehereDbContext ctx, person p, DateTime at, area toarea, activity act = null) =>
            ctx.authentications.Add(new authentication { person = p, requesttime = at, toareaid = toarea?.areaid, activityid = act?.activityid, authtype = AuthType.Chip, dbwritetime = at });

        /// <summary>
        /// Gives the abstract bar a public constructor that passes null to the base.
        /// </summary>
        class SelectBar : UserSelectBarBase
        {
            public SelectBar() : base(null) { }
        }

        [Fact]
        public void B1_FilterTreeAndSelectBarKeepTheVisibleEmployedPresentPeopleOfTheTeamAndGroup()
        {
            // The three people differ only in having a duty, a recent pass, or both.
            person employedpresent, present, employed;
            var team = NewTeam();
            using (var ctx = new CsbehereDbContext())
            {
                var area = ctx.areas.Add(new area { name = U("Budova") });
                // This person alone gets a duty, a group and a pass.
                employedpresent = NewPerson(ctx, team);
                employedpresent.persongroup = new persongroup { name = U("1.A") };
                // A pass but no duty.
                present = NewPerson(ctx, team, false);
                // A duty but no pass.
                employed = NewPerson(ctx, team);
                // Saved first so the people and the area have ids before the passes refer to them.
                ctx.SaveChanges();
                // Each of these entries was made an hour ago and was never followed by a leave, so
                // the person is still inside now. The person called employed has no pass at all.
                Pass(ctx, employedpresent, DateTime.Now.AddHours(-1), area);
                Pass(ctx, present, DateTime.Now.AddHours(-1), area);
                ctx.SaveChanges();
            }
            var selectable = new List<person> { employedpresent, present, employed };
            // With no logged person, the given list is filtered. With a person id, null is passed
            // instead and the base works out the people from that person. Ids are sorted so the
            // comparisons do not depend on order.
            int[] Filter(int? logged, bool withduty, bool presentonly) =>
                PersonGroupByTreeBase.FilterPersons(logged, logged == null ? selectable : null, withduty, presentonly).Select(p => p.personid).OrderBy(id => id).ToArray();
            int[] Ids(params person[] people) => people.Select(p => p.personid).OrderBy(id => id).ToArray();

            Assert.Equal(Ids(employedpresent, present, employed), Filter(null, false, false));
            // Requiring a duty drops the person who only has a pass.
            Assert.Equal(Ids(employedpresent, employed), Filter(null, true, false));
            // Requiring presence drops the person who only has a duty.
            Assert.Equal(Ids(employedpresent, present), Filter(null, false, true));
            Assert.Equal(Ids(employedpresent), Filter(null, true, true));
            // a person without relations to others sees only himself
            Assert.Equal(Ids(employed), Filter(employed.personid, false, false));
            // The people returned still expose their team, which is checked through the shared
            // team's name.
            Assert.Equal(team.name, PersonGroupByTreeBase.FilterPersons(null, selectable, false, false).First().team.name);

            // Selecting the team lists all three of its people.
            var bar = new SelectBar { SelectedTeam = team };
            Assert.Equal(3, bar.Persons.Count());
            // Narrowing to the group leaves only its one member.
            bar.SelectedPersonGroup = employedpresent.persongroup;
            Assert.Equal(employedpresent.personid, bar.Persons.Single().personid);
            // The group list also holds an entry whose persongroup is null.
            Assert.Contains(bar.PersonGroups, g => g.persongroup == null);
        }

        /// <summary>
        /// The defaults are true, 3 and an empty list, so any value that was not saved can be told
        /// apart from a saved one.
        /// </summary>
        class Settings
        {
            public bool Flag { get; set; } = true;
            public int Variant { get; set; } = 3;
            public List<person> People { get; set; } = new List<person>();
        }

        [Fact]
        public void B2_PersonSettingsKeepEachPropertyAndDefaultWhatIsNotSaved()
        {
            person p;
            using (var ctx = new CsbehereDbContext())
            {
                p = NewPerson(ctx, NewTeam(), false);
                ctx.SaveChanges();
            }
            using (var ctx = new CsbehereDbContext())
            {
                // Nothing has been saved yet, so every property keeps its default.
                var loaded = FuturePersonSettings.LoadSettings<Settings>(ctx, p.personid);
                Assert.Equal((true, 3, 0), (loaded.Flag, loaded.Variant, loaded.People.Count));
                // All three properties are written, including a list of people.
                FuturePersonSettings.WriteSettings(ctx, p.personid, new Settings { Flag = false, Variant = 1, People = new List<person> { p } });
            }
            using (var ctx = new CsbehereDbContext())
            {
                var loaded = FuturePersonSettings.LoadSettings<Settings>(ctx, p.personid);
                // In a fresh context the values come back, and the list comes back as the same
                // person's id.
                Assert.Equal((false, 1, p.personid), (loaded.Flag, loaded.Variant, loaded.People.Single().personid));
                // Only People is set here, so Flag and Variant are written with their defaults.
                FuturePersonSettings.WriteSettings(ctx, p.personid, new Settings { People = new List<person>() });
            }
            using (var ctx = new CsbehereDbContext())
                Assert.Empty(FuturePersonSettings.LoadSettings<Settings>(ctx, p.personid).People);
        }

        /// <summary>
        /// Records what the base asks for instead of building a grid. Columned collects each
        /// activity that gets middle columns. Columns keeps the final column set. Each activity
        /// yields one middle column and one end column. Run exposes the protected Compute.
        /// </summary>
        class MonthTable : MonthTableBase
        {
            public MonthTable() : base(null) { }
            public List<activity> Columned = new List<activity>();
            public List<ColumnDefLib> Columns;
            class Column : ColumnDefLib { public Column() : base("") { } }
            protected override void InitCheckedPeople(IEnumerable<person> persons) { }
            protected override ICollection<person> GetCheckedPeople() => new List<person>();
            protected override void SetDynamicColumns(IEnumerable<ColumnDefLib> columns) => Columns = columns.ToList();
            protected override IEnumerable<ColumnDefLib> CreateActivityTemplates_Mid(activity act) { Columned.Add(act); yield return new Column(); }
            protected override ColumnDefLib CreateActivityTemplate_End(activity act) => new Column();
            /// <summary>
            /// The view is null; the test reads Persons directly.
            /// </summary>
            protected override ICollectionView CreatePeopleView(IEnumerable<personstat> persons) => null;
            public void Run() => Compute();
        }

        [Fact]
        public void B3_MonthTableSumsTimeDaysAndDatesPerActivityAndGivesColumnsToUsedAndAlwaysActivities()
        {
            person p;
            activity substitute, unused, vacation;
            using (var ctx = new CsbehereDbContext())
            {
                var area = ctx.areas.Add(new area { name = U("Budova") });
                substitute = ctx.activities.Add(NewActivity(PresenceMode.Substitute));
                unused = ctx.activities.Add(NewActivity(PresenceMode.Registered));
                vacation = ctx.activities.Add(NewActivity(PresenceMode.Vacation));
                // The person's duty has 8 day hours, which the half-day rule below uses.
                p = NewPerson(ctx, NewTeam());
                ctx.SaveChanges();
                // Monday from 8:00 to 12:00 is 4 hours on the substitute activity, and Tuesday
                // from 8:00 to 10:00 is 2 hours. A pass with a null area closes each stretch.
                Pass(ctx, p, Monday.AddHours(8), area, substitute);
                Pass(ctx, p, Monday.AddHours(12), null);
                Pass(ctx, p, Monday.AddDays(1).AddHours(8), area, substitute);
                Pass(ctx, p, Monday.AddDays(1).AddHours(10), null);
                ctx.SaveChanges();
            }
            // The first day of the month containing Monday.
            var table = new MonthTable { SelectedMonth = new DateTime(2024, 3, 1) };

            table.Run();

            var stat = table.Persons.Single(s => s.person.personid == p.personid);
            // a day under half of the 8 day hours counts as half a day
            Assert.Equal((TimeSpan.FromHours(6), 1.5, "4.3., 5.3."),
                (stat.activitysums[substitute.activityid].Value, stat.activitydaycounts[substitute.activityid].Value, stat.activitydays[substitute.activityid]));
            // The used activity gets columns.
            Assert.Contains(table.Columned, a => a.activityid == substitute.activityid);
            // The vacation activity gets columns even though it has no passes.
            Assert.Contains(table.Columned, a => a.activityid == vacation.activityid);
            // An unused activity in registered mode gets none.
            Assert.DoesNotContain(table.Columned, a => a.activityid == unused.activityid);
            // The middle columns are numbered from 3 upward, one per activity, in the order the
            // activities were asked for.
            Assert.Equal(Enumerable.Range(3, table.Columned.Count), table.Columns.Take(table.Columned.Count).Select(c => c.index.Value));
            // One middle column and one end column per activity.
            Assert.Equal(2 * table.Columned.Count, table.Columns.Count);
        }

        class Shifts : ShiftEnumeratorBase
        {
            /// <summary>
            /// Sets the protected display range and reapplies the filter, as a view would when the
            /// range changes.
            /// </summary>
            public void Show(DateTime from, DateTime to)
            {
                _displayFrom = from;
                _displayTo = to;
                refreshFilter();
            }
        }

        [Fact]
        public void B4_ShiftEnumeratorListsTheShiftsOfAWeekScheduleAndOfAPersonsDutyInTheDays()
        {
            var schedule = new weekschedule { name = U("Rozvrh") };
            // A Monday shift from 6:00 to 14:00.
            schedule.shifts.Add(new shift { weekday = EnumDay.Mo, fromtime = TimeSpan.FromHours(6), totime = TimeSpan.FromHours(14), hours = 8 });
            // A Wednesday night shift from 22:00 that ends at 6:00 the next morning.
            schedule.shifts.Add(new shift { weekday = EnumDay.We, fromtime = TimeSpan.FromHours(22), totime = TimeSpan.FromHours(6), hours = 8 });
            person p;
            using (var ctx = new CsbehereDbContext())
            {
                // The person's team carries the schedule.
                p = NewPerson(ctx, NewTeam(schedule));
                ctx.SaveChanges();
            }
            var shifts = new Shifts();
            // The person and the schedule are picked from the base's own lists, so the selected
            // objects are the ones the base loaded.
            shifts.SelectedPerson = shifts.People.Single(x => x.personid == p.personid);
            shifts.SelectedWeekSchedule = shifts.WeekSchedules.Single(w => w.weekscheduleid == schedule.weekscheduleid);

            // The range runs from Monday to the Sunday six days later.
            shifts.Show(Monday, Monday.AddDays(6));

            // The night shift's end falls on Thursday at 6:00, after midnight.
            var expected = new[] { (Monday.AddHours(6), Monday.AddHours(14), 8m), (Monday.AddDays(2).AddHours(22), Monday.AddDays(3).AddHours(6), 8m) };
            Assert.Equal(expected, shifts.ScheduleResults.Select(s => (s.MinFrom, s.MaxTo, s.Hours)));
            // The person's duty gives the same shifts as the team's schedule, and they are named
            // after the duty.
            Assert.Equal(expected, shifts.PersonResults.Select(s => (s.MinFrom, s.MaxTo, s.Hours)));
            Assert.Equal(p.personduties.Single().name, shifts.PersonResults.First().Name);

            // A range of Monday alone leaves one shift, so the Wednesday shift falls outside it.
            shifts.Show(Monday, Monday);
            Assert.Single(shifts.ScheduleResults);
        }

        /// <summary>
        /// The constructors follow the base's: editing a saved vacation, adding one for a person
        /// over a range, and a full form that takes the end date before the start date and passes
        /// null for the remaining arguments. ShowDialog confirms at once, without any UI.
        /// Overlapping exposes the protected flag.
        /// </summary>
        class VacationDialog : VacationBase
        {
            public VacationDialog(vacation v, CsbehereDbContext ctx) : base(v, ctx) { }
            public VacationDialog(CsbehereDbContext ctx, person p, DateTime from, DateTime? to) : base(ctx, p, from, to) { }
            public VacationDialog(CsbehereDbContext ctx, person p, VacationType vtype, DateTime? to, DateTime? from, DayPart fraction, int duty, int activity)
                : base(ctx, null, p, null, vtype, to, from, fraction, duty, activity, null) { }
            public bool Overlapping => _isOverlapping;
            protected override bool ShowDialog() => true;
        }

        [Fact]
        public void B5_VacationDialogAddsAndEditsVacationsOfTheDutyAndTellsOverlapsAndRights()
        {
            person p, other;
            activity vacation;
            using (var ctx = new CsbehereDbContext())
            {
                var team = NewTeam();
                vacation = NewActivity(PresenceMode.Vacation);
                // The vacation activity is added to the team, so the dialog offers exactly this
                // one activity.
                team.activities.Add(vacation);
                p = NewPerson(ctx, team);
                other = NewPerson(ctx, team);
                ctx.SaveChanges();
            }
            int dutyid = p.personduties.Single().persondutyid;
            using (var ctx = new CsbehereDbContext())
            {
                // Adding a vacation for Monday and Tuesday picks the duty that is valid on those
                // dates.
                var dialog = new VacationDialog(ctx, ctx.persons.Find(p.personid), Monday, Monday.AddDays(1));
                Assert.Equal(dutyid, dialog.PersonDuty.persondutyid);
                dialog.Activity = dialog.Activities.Single();
                Assert.True(dialog.ShowAddDialog(out var added));
                ctx.SaveChanges();
                // The database function counts the two full days of the saved vacation.
                Assert.Equal(2, ctx.vacationlength_days(dutyid, added.vacation.datefrom, added.vacation.dateto, added.vacation.timefrom, added.vacation.timeto));
            }
            using (var ctx = new CsbehereDbContext())
            {
                var person = ctx.persons.Find(p.personid);
                // Half of Tuesday overlaps the vacation saved above.
                Assert.True(new VacationDialog(ctx, person, VacationType.DayPart, null, Monday.AddDays(1), DayPart.SecondHalf, dutyid, vacation.activityid).Overlapping);
                // The second half of Wednesday has no overlap. It is stored as the day fraction
                // from 0.5 to 1, and its end date is set to its start date.
                var half = new VacationDialog(ctx, person, VacationType.DayPart, null, Monday.AddDays(2), DayPart.SecondHalf, dutyid, vacation.activityid);
                Assert.Equal((false, 0.5m, 1m, Monday.AddDays(2)), (half.Overlapping, half.timefrom.Value, half.timeto.Value, half.DateTo));
                // more days with an empty end date end before they start and take no duty
                var unended = new VacationDialog(ctx, person, VacationType.ManyDays, null, Monday.AddDays(7), DayPart.FirstHalf, dutyid, vacation.activityid);
                Assert.Equal((DateTime.MinValue, null), (unended.DateTo, unended.PersonDuty));

                var saved = ctx.vacations.Single(v => v.personduty.personid == p.personid);
                // While another person is logged in, the edit is refused. Once no one is logged
                // in, the same edit goes through.
                var edit = new VacationDialog(saved, ctx) { LoggedPersonId = other.personid };
                // A full-day vacation loads as the fraction from 0 to 1.
                Assert.Equal((0m, 1m, Monday.AddDays(1)), (edit.timefrom.Value, edit.timeto.Value, edit.DateTo));
                Assert.False(edit.ShowEditDialog());
                edit.LoggedPersonId = null;
                // Moves the end from Tuesday to Wednesday.
                edit.DateTo = Monday.AddDays(2);
                Assert.True(edit.ShowEditDialog());
                ctx.SaveChanges();
            }
            using (var ctx = new CsbehereDbContext())
                Assert.Equal(Monday.AddDays(2), ctx.vacations.Single(v => v.personduty.personid == p.personid).dateto);
        }

        class WorkReport : VykazPraceBase
        {
            public WorkReport() : base(null, "Tým") { }
            /// <summary>
            /// The paths used below never call this, so it throws.
            /// </summary>
            protected override bool SelectPersonDuties(CsbehereDbContext ctx, out IEnumerable<personduty> personduties) => throw new NotSupportedException();
        }

        [Fact]
        public void B6_WorkReportHoldsTheDutysPresencesOfTheMonthNamesTheUnauthorizedOnesAndGoesByMail()
        {
            person p;
            // A unique address, so the single message can be matched to this person.
            var mail = U("jana").Replace(' ', '.') + "@firma.cz";
            using (var ctx = new CsbehereDbContext())
            {
                var area = ctx.areas.Add(new area { name = U("Budova") });
                var work = ctx.activities.Add(NewActivity(PresenceMode.Normal));
                p = NewPerson(ctx, NewTeam());
                p.personmails.Add(new personmail { mail = mail });
                ctx.SaveChanges();
                // Monday from 8:00 to 12:00 on a normal activity.
                Pass(ctx, p, Monday.AddHours(8), area, work);
                Pass(ctx, p, Monday.AddHours(12), null);
                // A full-day vacation on Wednesday, inserted directly rather than through the
                // dialog. It is reported below as unauthorized.
                ctx.vacations.Add(new vacation { persondutyid = p.personduties.Single().persondutyid, activity = NewActivity(PresenceMode.Vacation), datefrom = Monday.AddDays(2), dateto = Monday.AddDays(2), timefrom = 0, timeto = 1, createdat = Monday });
                ctx.SaveChanges();
            }
            var report = new WorkReport { DisplayDate = new DateTime(2024, 3, 1) };
            var local = report.CreateReport();

            // Fills the report with the duty's month and returns the entries that are not
            // authorized.
            report.SetupReportFor(local, p.personduties.Single().persondutyid, out var unauthorized);

            Assert.Equal("6.3.", unauthorized.Single().TimeDescription());
            var rows = (List<vykazitem>)local.DataSources.Single().Value;
            // Worked through: the work row runs from 8:00 to 12:00 and lasts 4 hours. The vacation
            // row is shown from 0:00 for the duty's 8 day hours.
            Assert.Equal(new[] { ("8:00", "12:00", "4:00:00"), ("0:00", "8:00", "8:00:00") }, rows.Select(r => (r.from, r.to, r.hours)));
            // The rendered PDF's bytes, read as ASCII, contain the work row's times.
            Assert.Contains("| 8:00 | 12:00 |", Encoding.ASCII.GetString(local.Render("PDF", null)));

            // A local SMTP receiver from the database fixture. It is stopped in finally even when
            // an assertion fails.
            var smtp = DatabaseFixture.StartSmtp();
            try
            {
                using (var ctx = new CsbehereDbContext())
                {
                    // Sends the report for the person's duties in a new context.
                    report.SendMassEmail(ctx, ctx.personduties.Where(pd => pd.personid == p.personid).ToList());
                }
                var sent = smtp.Messages.Single();
                // The message goes only to the person's stored address and carries a PDF.
                Assert.Equal(new[] { mail }, sent.To);
                Assert.Contains("application/pdf", sent.Data);
            }
            finally
            {
                smtp.Stop();
            }
        }
    }
}
