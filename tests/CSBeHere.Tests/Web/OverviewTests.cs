/*
 * Drives the overview, month-end and report pages of the running site over HTTP, and checks both
 * the returned HTML and the database rows those pages change. Each test calls NewData, usually
 * through NewManager. NewData writes a fresh set of uniquely named roles, team, people,
 * controllers, activities, passes and one vacation around Monday 4 March 2024. It then logs the
 * manager in by token and keeps that cookie-holding browser in the Data record. Requests go
 * through Post and Get, which return HTML-decoded text. Several pages later show the filter last
 * submitted by the same browser, so the order of requests inside a test matters.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using CSBeHereEFModel;
using MilaLio.Const;
using Xunit;

namespace CSBeHere.Tests.Web
{
    /// <summary>
    /// Jobs W9-W20 through HTTP against the started site and server, logged in by token as a
    /// manager whose role sees (and may change passes and vacations of) a worker with passes and an
    /// unauthorized vacation in March 2024, and an absent colleague.
    /// </summary>
    [Collection("Database")]
    public class OverviewTests : IClassFixture<WebFixture>
    {
        /// <summary>
        /// The anchor of all seeded times: 4 March 2024 is a Monday. The passes fall at Monday
        /// 08:00 and 12:00, the vacation on Monday.AddDays(2), which is Wednesday 6 March, and
        /// EditedPresence at Monday.AddHours(37), which is Tuesday 13:00.
        /// </summary>
        static readonly DateTime Monday = new DateTime(2024, 3, 4);

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so U("n") gives "n" plus 8 characters.
        /// Names and nicks then stay distinct between tests that share one database.
        /// </summary>
        static string U(string s) => s + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The entities one NewData call created, read after its context is disposed. Ids and the
        /// navigation collections filled while the context was open remain usable, together with
        /// the manager's logged-in browser.
        /// </summary>
        class Data
        {
            public person Manager, Worker, Absent;
            public role ManagerRole;
            public team Team;
            public weekschedule Schedule;
            public controller Door;
            public int VacationId;
            public activity Holiday, Work;
            public area Area;
            public WebFixture.Browser Browser;
            /// <summary>
            /// Single relies on NewPerson adding exactly one duty per person; a second duty would
            /// make this throw.
            /// </summary>
            public int DutyId => Worker.personduties.Single().persondutyid;
        }

        /// <summary>
        /// Adds a person in the given team and role with one duty from 1 January 2024 at 40 week
        /// hours and 8 day hours. Salt and hash are empty, so these people are reached by login
        /// token only. Nothing is saved here; the caller's SaveChanges writes the person, role link
        /// and duty together.
        /// </summary>
        static person NewPerson(CsbehereDbContext ctx, team team, role role, string lastname)
        {
            var p = ctx.persons.Add(new person { firstname = "Jan", lastname = lastname, nick = U("n"), passwordsalt = "", passwordhash = new byte[0], team = team });
            p.roles.Add(role);
            ctx.personduties.Add(new personduty { person = p, name = U("Uvazek"), fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays });
            return p;
        }

        /// <summary>
        /// Logs in by token. The browser follows redirects, so the final request path shows where
        /// the site sent it; only a login that lands on the user home passes.
        /// </summary>
        static WebFixture.Browser LoggedIn(person person)
        {
            var browser = new WebFixture.Browser();
            // The token is escaped because it is placed in a query string.
            Assert.Equal("/UserHome/UserHome", browser.GetAsync("Login/Index?logintoken=" + Uri.EscapeDataString(person.logintoken)).Result.RequestMessage.RequestUri.AbsolutePath);
            return browser;
        }

        /// <summary>
        /// Builds one test world. Each entry of modules becomes a full-access module right of the
        /// manager role. The manager role is linked twice to the staff role, for editing passes and
        /// vacations, which is what puts Worker and Absent in the manager's reach. The role may
        /// open the first door but not the second.
        /// </summary>
        static Data NewData(params string[] modules)
        {
            var d = new Data();
            using (var ctx = new CsbehereDbContext())
            {
                // Worker and Absent get this role; the manager does not, so the manager's own row
                // stays out of filters that list only chosen people.
                var staff = new role { name = U("Zamestnanci"), accesscontroltype = AccessControlLevel.ReadOnly };
                d.ManagerRole = new role { name = U("Vedouci"), accesscontroltype = AccessControlLevel.ReadOnly, swaccess_www = true };
                foreach (var module in modules)
                    d.ManagerRole.rolemoduleaccesses.Add(new rolemoduleaccess { modulename = module, subitemaccesstype = SubItemAccessType.FullAccess });
                d.ManagerRole.roleroles.Add(new rolerole { relatedrole = staff, relationtype = RelationType.roleroleAuthenticationsEditing });
                d.ManagerRole.roleroles.Add(new rolerole { relatedrole = staff, relationtype = RelationType.roleroleVacationEditing });
                d.Door = ctx.controllers.Add(new controller { name = U("Vchod"), serialnr = Guid.NewGuid().ToByteArray().Take(4).ToArray() });
                d.ManagerRole.rolecontrollers.Add(new rolecontroller { controller = d.Door, canOpenDoor = true });
                // A controller whose name starts with "Sklad", tied to the role with canOpenDoor
                // false, so the door list must leave it out.
                d.ManagerRole.rolecontrollers.Add(new rolecontroller { controller = ctx.controllers.Add(new controller { name = U("Sklad"), serialnr = Guid.NewGuid().ToByteArray().Take(4).ToArray() }), canOpenDoor = false });
                d.Schedule = new weekschedule { name = U("Rozvrh") };
                // The schedule's only shift is Monday 06:00-14:00, which W16 expects on 4 and 11
                // March.
                d.Schedule.shifts.Add(new shift { weekday = EnumDay.Mo, fromtime = TimeSpan.FromHours(6), totime = TimeSpan.FromHours(14), hours = 8 });
                d.Team = new team { name = U("Dilna"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhleni") } };
                ctx.weekschedules.Add(d.Schedule);
                d.Manager = NewPerson(ctx, d.Team, d.ManagerRole, U("Vedouci"));
                d.Manager.GenerateLoginToken();
                d.Worker = NewPerson(ctx, d.Team, staff, U("Novak"));
                d.Absent = NewPerson(ctx, d.Team, staff, U("Svoboda"));
                var area = d.Area = ctx.areas.Add(new area { name = U("Budova") });
                var work = d.Work = ctx.activities.Add(new activity { name = U("Prace"), activitycategory = new activitycategory { name = U("Test") }, presencemode = PresenceMode.Normal, passpresence = true });
                var holiday = d.Holiday = ctx.activities.Add(new activity { name = U("Dovolena"), activitycategory = new activitycategory { name = U("Test") }, presencemode = PresenceMode.Vacation, blockpresence = true });
                // The first save assigns the area and activity ids, which the next authentication
                // takes as plain id fields.
                ctx.SaveChanges();
                // Two chip passes of the worker on Monday 4 March: 08:00 into the area with the
                // work activity, then 12:00 with neither.
                ctx.authentications.Add(new authentication { person = d.Worker, requesttime = Monday.AddHours(8), toareaid = area.areaid, activityid = work.activityid, authtype = AuthType.Chip, dbwritetime = Monday });
                ctx.authentications.Add(new authentication { person = d.Worker, requesttime = Monday.AddHours(12), authtype = AuthType.Chip, dbwritetime = Monday });
                // A one-day vacation on Wednesday 6 March created by the manager with no
                // presauthid, which is what Authorized reads as unauthorized.
                d.VacationId = ctx.vacations.Add(new vacation { persondutyid = d.Worker.personduties.Single().persondutyid, activity = holiday, datefrom = Monday.AddDays(2), dateto = Monday.AddDays(2), timefrom = 0, timeto = 1, createdat = Monday, createdby = d.Manager.personid }).vacationid;
                ctx.SaveChanges();
                // The id is read again after the save, when the database has assigned it.
                // Filtering by the worker finds this row because it is the only vacation of his
                // duty.
                d.VacationId = ctx.vacations.Single(v => v.personduty.personid == d.Worker.personid).vacationid;
            }
            // Logging in happens after the context is closed, so the site reads the committed
            // rows, the manager's token among them.
            d.Browser = LoggedIn(d.Manager);
            return d;
        }

        /// <summary>
        /// Gives the manager role every module name, so no page in these tests is refused for
        /// missing module rights.
        /// </summary>
        static Data NewManager() => NewData(ModuleNames.MODULES);

        /// <summary>
        /// Form-encodes the fields in the given order and accepts repeated keys, so several
        /// "persons" values reach the action as a list. The reply comes back HTML-decoded.
        /// </summary>
        static string Post(HttpClient browser, string url, params (string, string)[] fields) =>
            WebFixture.Text(browser.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))).Result);

        static string Get(HttpClient browser, string url) => WebFixture.Text(browser.GetAsync(url).Result);

        /// <summary>
        /// Reads the vacation through a new context, so it sees what the site wrote rather than the
        /// test's own copy.
        /// </summary>
        static bool Authorized(int vacationid)
        {
            using (var ctx = new CsbehereDbContext())
                return ctx.vacations.Find(vacationid).presauthid != null;
        }

        [Fact]
        public void W9_W20_DoorsListTheOpenableOnes_RolesShowMembersAndAccesses_AModuleWithoutRightIsRefused()
        {
            // The manager's role opens exactly one door, so DoorList shows that door and no name
            // containing "Sklad". The Doors page only has to point at DoorList.
            var d = NewManager();

            var doors = Get(d.Browser, "Doors/DoorList");
            Assert.Contains(d.Door.name, doors);
            Assert.DoesNotContain("Sklad", doors);
            Assert.Contains("Doors/DoorList", Get(d.Browser, "Doors/Doors"));

            var roles = Get(d.Browser, "Role/GetAllRoles");
            // The counts in the role row follow from NewData. There is 1 person, the manager.
            // There are MODULES.Length modules. The 2 related roles are the two links to the staff
            // role, and the 2 remote doors are both controllers. Web access appears because
            // swaccess_www is set.
            Assert.Contains($"<td>{d.ManagerRole.name}</td><td>lidé (1)</td><td>moduly ({ModuleNames.MODULES.Length}), provázané role (2), vzdálené otevírání dveří (2), SW přístup: web</td>", roles);

            // A second world whose manager role has only the dashboard module; pages outside it
            // redirect to the user home instead of returning an error.
            var clerk = NewData(ModuleNames.DASHBOARD);
            Assert.Equal("/UserHome/UserHome", clerk.Browser.GetAsync("Role/GetAllRoles").Result.RequestMessage.RequestUri.AbsolutePath);
            Assert.Equal("/UserHome/UserHome", clerk.Browser.GetAsync("MonthEnd/MonthTable").Result.RequestMessage.RequestUri.AbsolutePath);
        }

        [Fact]
        public void W10_W11_DailyOverviewShowsTheChosenPeoplePresentAndAbsent_TheFilterRedrawsWithoutSaving()
        {
            var d = NewManager();
            // Tuples with the same key "persons", one per chosen person.
            var persons = new[] { ("persons", d.Worker.personid.ToString()), ("persons", d.Absent.personid.ToString()) };

            // The rerender gets only the worker. It must check his box and leave the colleague's
            // box unchecked, with the regex requiring the tag to close right after the value. It
            // must also keep the tree variant 1 and the date.
            var redrawn = Post(d.Browser, "Sessionless/DailyOverviewFilterRerender", new[] { ("selectDate", "2024-03-04"), ("treeVariant", "1") }.Concat(persons.Take(1)).ToArray());
            Assert.Contains($"name=\"persons\" value=\"{d.Worker.personid}\" checked", redrawn);
            Assert.Matches($"name=\"persons\" value=\"{d.Absent.personid}\"\\s+/>", redrawn);
            Assert.Contains("<option value=\"1\" selected>", redrawn);
            Assert.Contains("value=\"2024-03-04\"", redrawn);
            // The rerender must not store the filter, so the full page still shows the worker
            // unchecked.
            Assert.DoesNotContain($"value=\"{d.Worker.personid}\" checked", Get(d.Browser, "DailyOverview/DailyOverview"));

            // On 4 March the worker has the 08:00 pass and shows as present. The colleague has
            // nothing and shows as absent. The manager was not chosen, so no row carries his name.
            var rows = Post(d.Browser, "DailyOverview/PresenceFilter", new[] { ("selectDate", "2024-03-04"), ("treeVariant", "0") }.Concat(persons).ToArray());
            Assert.Matches($"<tr class=\"present\">\\s*<td>{d.Worker.lastname} Jan</td>", rows);
            Assert.Matches($"<tr class=\"absent\">\\s*<td>{d.Absent.lastname} Jan</td>", rows);
            Assert.DoesNotContain(d.Manager.lastname, rows);

            // Unlike the rerender, PresenceFilter stores the filter: the page now shows the worker
            // checked, his team and the date.
            var page = Get(d.Browser, "DailyOverview/DailyOverview");
            Assert.Contains($"value=\"{d.Worker.personid}\" checked", page);
            Assert.Contains(d.Team.name, page);
            Assert.Contains("value=\"2024-03-04\"", page);
        }

        [Fact]
        public void W12_BlockAuthorizationShowsTheUnauthorizedVacationAndAuthorizesThem()
        {
            var d = NewManager();

            // The range text "04.03.2024 - 10.03.2024" covers the week of the Wednesday vacation.
            // With onlyUnauthorized set, only the worker has something to authorize.
            var rows = Post(d.Browser, "MonthEnd/PresenceFilter", ("selectDate", "04.03.2024 - 10.03.2024"), ("treeVariant", "0"), ("onlyUnauthorized", "true"),
                ("persons", d.Worker.personid.ToString()), ("persons", d.Absent.personid.ToString()));
            // The second argument is the failure message, the site's /log page, so a failure shows
            // the server's logged error.
            Assert.True(rows.Contains(d.Worker.lastname), Get(d.Browser, "log"));
            Assert.DoesNotContain(d.Absent.lastname, rows);
            Assert.Contains("class=\"unauthorized\"", rows);
            Assert.Contains("name=\"vacations\" value=\"" + d.VacationId, Post(d.Browser, "MonthEnd/AuthorizeDetailList", ("personid", d.Worker.personid.ToString())));

            // The action answers with a JSON string. After it, the vacation has a presauthid and
            // the worker leaves the block list, while the page keeps the last range.
            Assert.Equal("\"authorized\"", Post(d.Browser, "MonthEnd/AuthorizeAllVacations"));
            Assert.True(Authorized(d.VacationId));
            Assert.DoesNotContain(d.Worker.lastname, Get(d.Browser, "MonthEnd/BlockAuthorizationPresence"));
            Assert.Contains("value=\"04.03.2024 - 10.03.2024\"", Get(d.Browser, "MonthEnd/BlockAuthorization"));
        }
    
        /// <summary>
        /// The March 2024 filter with only the worker chosen, shared by the month pages below.
        /// </summary>
        static (string, string)[] Month(Data d) => new[] { ("selectDate", "2024-03"), ("treeVariant", "0"), ("persons", d.Worker.personid.ToString()) };

        /// <summary>
        /// The colleague, who may not change passes, enters the worker's presence on Tuesday 13-14,
        /// unauthorized.
        /// </summary>
        static void EditedPresence(Data d)
        {
            // Monday.AddHours(37) is 24 + 13 hours after midnight, Tuesday 5 March 13:00, and
            // AddHours(38) is 14:00. The colleague passed as author is what W19 expects in the
            // author column.
            using (var ctx = new CsbehereDbContext())
                ctx.setpresence(d.Absent.personid, d.Worker.personid, d.DutyId, d.Area.areaid, d.Work.activityid, Monday.AddHours(37), Monday.AddHours(38), (short)WorkTimeChangeType.NormalEdit, null);
        }

        [Fact]
        public void W13_W14_MonthOverviewAndTableShowThePersonsMonth()
        {
            var d = NewManager();
            EditedPresence(d);

            // The chart must hold one day cell per day of March, and a link to the worker's
            // unauthorized items that leads back to this page.
            var chart = Post(d.Browser, "MonthEnd/MonthOverviewChart", Month(d));
            Assert.Contains(d.Worker.lastname, chart);
            // 31 titles such as "4. 3. 2024", one for each day of March.
            Assert.Equal(31, Regex.Matches(chart, "title=\"\\d+\\. 3\\. 2024\"").Count);
            Assert.Contains($"/MonthEnd/UnauthorizedPresence?date=2024-03&pid={d.Worker.personid}&back=MonthOverview", chart);
            // The detail of the chosen person shows the 08:00 pass, the vacation as a checkbox,
            // and the 13:00 edited presence.
            var detail = Post(d.Browser, "MonthEnd/MonthOverviewDetail", ("personid", d.Worker.personid.ToString()));
            Assert.Contains("08:00", detail);
            Assert.Contains("name=\"vacations\" value=\"" + d.VacationId, detail);
            Assert.Contains("13:00", detail);
            Assert.DoesNotContain("name=\"base64\" />", detail);

            // The table names the worker, has a column for the holiday activity, and leaves out
            // the unselected colleague.
            var table = Post(d.Browser, "MonthEnd/MonthTableTable", Month(d));
            Assert.Contains($"<td>{d.Worker.lastname} Jan</td>", table);
            Assert.Contains($"<th>{d.Holiday.name}</th>", table);
            Assert.DoesNotContain(d.Absent.lastname, table);
            // Both full pages must show March, the month last posted to their table actions.
            foreach (var page in new[] { "MonthOverview", "MonthTable" })
                Assert.Contains("name=\"selectDate\" value=\"2024-03\"", Get(d.Browser, "MonthEnd/" + page));
        }

        [Fact]
        public void W15_MonthSaldosAreSavedAndUnsavedAfterTheQuestion()
        {
            var d = NewManager();
            var march = new DateTime(2024, 3, 1);
            using (var ctx = new CsbehereDbContext())
            {
                // A February sum row for the worker's duty with an end of 60 minutes, placed
                // before March is saved.
                ctx.persondutymonthworksums.Add(new persondutymonthworksum { persondutyid = d.DutyId, month = march.AddMonths(-1), monthstartminutes = 0, monthendminutes = 60 });
                ctx.SaveChanges();
            }

            var table = Post(d.Browser, "MonthEnd/MonthSaldosTable", Month(d));
            Assert.Contains($"name=\"personid[0]\" value=\"{d.Worker.personid}\"", table);

            // Row 0 of the indexed form: the end is given as "10:30", the correction is left
            // empty, and the note is "uzaverka". The action answers with the JSON string "ok".
            Assert.Equal("\"ok\"", Post(d.Browser, "MonthEnd/TrySaveMonthSums", ("personid[0]", d.Worker.personid.ToString()), ("endminutes[0]", "10:30"), ("saldocorrection_minutes[0]", ""), ("note[0]", "uzaverka")));
            // The March row now exists with an end value and the note; the minute count itself is
            // not checked.
            using (var ctx = new CsbehereDbContext())
                Assert.Equal((true, "uzaverka"), ctx.persondutymonthworksums.Where(s => s.persondutyid == d.DutyId && s.month == march).ToList().Select(s => (s.monthendminutes.HasValue, s.note)).Single());
            Assert.Contains("name=\"note[0]\" value=\"uzaverka\"", Post(d.Browser, "MonthEnd/MonthSaldosTable", Month(d)));
            Assert.Contains("/Sessionless/MonthSaldosFilterRerender", Get(d.Browser, "MonthEnd/MonthSaldos"));

            // Unsaving without force answers with a confirmation form. Repeating the request with
            // force=true deletes the March row.
            Assert.Contains("id=\"forceUnsaveSaldos\"", Post(d.Browser, "MonthEnd/TryUnsaveMonthSums"));
            Assert.Equal("\"ok\"", Post(d.Browser, "MonthEnd/TryUnsaveMonthSums", ("force", "true")));
            using (var ctx = new CsbehereDbContext())
                Assert.False(ctx.persondutymonthworksums.Any(s => s.persondutyid == d.DutyId && s.month == march));
        }

        [Fact]
        public void W15_ASaveKeepsTheFundValues()
        {
            var d = NewManager();
            var march = new DateTime(2024, 3, 1);
            // A fund-managed activity; the entity is added through the duty link below, so the
            // same object gets its id on save.
            var fund = new activity { name = U("Fond"), activitycategory = new activitycategory { name = U("Test") }, presencemode = PresenceMode.Vacation, blockpresence = true, fundmanagement = true };
            using (var ctx = new CsbehereDbContext())
            {
                ctx.persondutyactivities.Add(new persondutyactivity { persondutyid = d.DutyId, activity = fund });
                ctx.persondutymonthworksums.Add(new persondutymonthworksum { persondutyid = d.DutyId, month = march.AddMonths(-1), monthstartminutes = 0, monthendminutes = 60 });
                // February's fund balance starts at 40 and ends at 37.5 hours, which becomes
                // March's start.
                ctx.persondutymonthactivitysums.Add(new persondutymonthactivitysum { persondutyid = d.DutyId, activity = fund, month = march.AddMonths(-1), monthstarthours = 40, monthendhours = 37.5m });
                ctx.SaveChanges();
            }

            // Maps every input name in the table to its value, or to "" when the tag has no value
            // attribute. ToDictionary throws if a name appears twice.
            var fields = Regex.Matches(Post(d.Browser, "MonthEnd/MonthSaldosTable", Month(d)), "<input type=\"\\w+\" name=\"([^\"]+)\"( value=\"([^\"]*)\")?").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => m.Groups[3].Value);
            // Finds the fund's row among the activity inputs. Substring(13) skips "activityid[0]",
            // which is 13 characters long, leaving the suffix such as "[1]" that names the
            // matching correction field.
            var j = fields.Single(f => f.Key.StartsWith("activityid[0]") && f.Value == fund.activityid.ToString()).Key.Substring(13);
            fields["correctionValue[0]" + j] = "2";
            // All table fields are posted back unchanged apart from the correction of 2 hours.
            Assert.Equal("\"ok\"", Post(d.Browser, "MonthEnd/TrySaveMonthSums", fields.Select(f => (f.Key, f.Value)).ToArray()));
            // March starts at February's end of 37.5, and the correction raises the end to 37.5 +
            // 2 = 39.5.
            using (var ctx = new CsbehereDbContext())
                Assert.Equal((37.5m, (decimal?)39.5m), ctx.persondutymonthactivitysums.Where(s => s.persondutyid == d.DutyId && s.month == march).ToList().Select(s => (s.monthstarthours, s.monthendhours)).Single());
        }

        [Fact]
        public void W16_ShiftEnumeratorListsTheShiftsOfTheWeekScheduleInTheRange()
        {
            var d = NewManager();

            // The schedule id in the query must come back as the selected option.
            var page = Get(d.Browser, "MonthEnd/ShiftEnumerator?schedule=" + d.Schedule.weekscheduleid);
            Assert.True(page.Contains($"<option selected=\"selected\" value=\"{d.Schedule.weekscheduleid}\">"), Get(d.Browser, "log"));
            var data = Get(d.Browser, $"MonthEnd/ShiftEnumeratorData?schedule={d.Schedule.weekscheduleid}&selectDate=" + Uri.EscapeDataString("04.03.2024 - 17.03.2024"));
            // From 4 to 17 March the Monday shift occurs on 4 and 11 March at 06:00. Distinct
            // makes a date that appears in several cells count once.
            Assert.Equal(new[] { "4. 3. 2024 06:00", "11. 3. 2024 06:00" }, Regex.Matches(data, @"<td>(\d+\. 3\. 2024 06:00)</td>").Cast<Match>().Select(m => m.Groups[1].Value).Distinct());
        }

        [Fact]
        public void W17_W19_WorkReportListsTheUnauthorizedUntilTheyAreAuthorizedThenGivesThePdf()
        {
            var d = NewManager();
            // Stores month, team, person and duty as the browser's selection, which the later GETs
            // without parameters use.
            Post(d.Browser, "MonthEnd/UserSelectBarChange", ("month", "2024-03"), ("group", "0"), ("team", d.Team.teamid.ToString()), ("person", d.Worker.personid.ToString()), ("personduty", d.DutyId.ToString()));

            Assert.Matches($"<option selected=\"selected\" value=\"{d.Worker.personid}\">", Get(d.Browser, "MonthEnd/WorkReports"));
            var frame = Get(d.Browser, "MonthEnd/WorkReportFrame");
            // Before authorization the frame lists 6 March, the vacation day, and holds no report
            // frame.
            Assert.Contains("<li>6.3.</li>", frame);
            Assert.DoesNotContain("<iframe", frame);

            var unauthorized = $"MonthEnd/UnauthorizedPresenceTable?date=2024-03-01&pid={d.Worker.personid}";
            // The back parameter becomes the page's link back to WorkReports.
            Assert.Contains("href=\"/MonthEnd/WorkReports\"", Get(d.Browser, $"MonthEnd/UnauthorizedPresence?date=2024-03-01&back=WorkReports&pid={d.Worker.personid}"));
            Assert.Contains($"name=\"vacations\" value=\"{d.VacationId}\"", Get(d.Browser, unauthorized));
            // TryAuthorize only answers with a confirmation containing the authorize button.
            // Posting the same vacation to the table authorizes it and removes it from the list.
            Assert.Contains("id=\"authorize\"", Post(d.Browser, "MonthEnd/UnauthorizedPresenceTryAuthorize", ("vacations", d.VacationId.ToString())));
            Assert.DoesNotContain($"value=\"{d.VacationId}\"", Post(d.Browser, unauthorized, ("vacations", d.VacationId.ToString())));
            Assert.True(Authorized(d.VacationId));

            // Once nothing is unauthorized, the frame embeds the report, with its src holding
            // person, duty and month.
            var url = Regex.Match(Get(d.Browser, "MonthEnd/WorkReportFrame"), "<iframe class=\"report\" src=\"/([^\"]+)\"").Groups[1].Value;
            Assert.Equal($"MonthEnd/WorkReport?personid={d.Worker.personid}&persondutyid={d.DutyId}&date=2024-03", url);
            var pdf = d.Browser.GetAsync(url).Result;
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            // Decoded as ASCII, the PDF must contain the 08:00-12:00 pass pair as a table row.
            Assert.Contains("| 8:00 | 12:00 |", Encoding.ASCII.GetString(pdf.Content.ReadAsByteArrayAsync().Result));

            var printed = d.Browser.GetAsync($"MonthEnd/PrintWorkReport?date=2024-03-01&pd={d.DutyId}&pd={d.DutyId}").Result;
            Assert.Equal("application/pdf", printed.Content.Headers.ContentType.MediaType);
            // The duty is given twice, so the print has two pages. The \b keeps "/Type /Pages"
            // from being counted.
            Assert.Equal(2, Regex.Matches(Encoding.ASCII.GetString(printed.Content.ReadAsByteArrayAsync().Result), @"/Type\s*/Page\b").Count);
        }

        [Fact]
        public void W19_UnauthorizedPresenceTableNamesThePersonAreaActivityAndAuthor()
        {
            var d = NewManager();
            EditedPresence(d);

            var table = Get(d.Browser, $"MonthEnd/UnauthorizedPresenceTable?date=2024-03-01&pid={d.Worker.personid}");
            // A row of the unauthorized table: the worker's full name, two cells of any text, the
            // area, the work activity, and the colleague as author.
            Assert.Matches($"<td>{d.Worker.firstnamelastname}</td>(\\s*<td>[^<]*</td>){{2}}\\s*<td>{d.Area.name}</td>\\s*<td>{d.Work.name}</td>\\s*<td>{d.Absent.firstnamelastname}</td>", table);
            Assert.Contains($"<td>{d.Holiday.name}</td>", table);
        }

        [Fact]
        public void W18_ReportForWagesNamesTheUnauthorizedAndLinksTheDocument()
        {
            var d = NewManager();

            // The page must point its filter at the sessionless rerender action.
            Assert.Contains("/Sessionless/ReportForWagesFilterRerender", Get(d.Browser, "MonthEnd/ReportForWages"));
            var frame = Post(d.Browser, "MonthEnd/ReportForWagesFrame", Month(d));
            Assert.Contains($"/MonthEnd/UnauthorizedPresence?date=2024-03&pid={d.Worker.personid}&back=ReportForWages", frame);
            Assert.Contains(d.Worker.firstnamelastname, frame);
            // The report's address is read from the frame's iframe src, without the leading slash.
            var url = Regex.Match(frame, "<iframe class=\"report\" src=\"/([^\"]+)\"").Groups[1].Value;
            Assert.StartsWith("MonthEnd/ReportForWagesDoc?key=", url);
            var pdf = d.Browser.GetAsync(WebUtility.HtmlDecode(url)).Result;
            Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
            // The worker's last name must be found in the PDF bytes decoded as UTF-8.
            Assert.Contains(d.Worker.lastname, Encoding.UTF8.GetString(pdf.Content.ReadAsByteArrayAsync().Result));
        }
    }
}
