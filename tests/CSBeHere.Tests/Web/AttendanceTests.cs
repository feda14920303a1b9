/*
 * Drives the employee attendance pages of the running site over HTTP, signed in by the person's
 * login token. NewPerson saves a person whose role grants the dashboard, editing of its own
 * presence, the work and vacation activities and an all-day SW door. Tests post to controller
 * actions, match the returned HTML or messages, and check the database where the result is stored.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CSBeHereEFModel;
using Xunit;

namespace CSBeHere.Tests.Web
{
    /// <summary>
    /// Jobs W4-W8, the employee's attendance pages, through HTTP against the started site and
    /// server, signed in by the person's login token.
    /// </summary>
    [Collection("Database")]
    public class AttendanceTests : IClassFixture<WebFixture>
    {
        /// <summary>
        /// Appends 8 hex digits of a new Guid so names stay unique in the shared database.
        /// </summary>
        static string U(string s) => s + " " + Guid.NewGuid().ToString("N").Substring(0, 8);

        class World
        {
            public person person;
            public personduty duty;
            public area area;
            public activity work;
            public activity vacation;
            public authentdevice door;
        }

        /// <summary>
        /// A person with a duty, in a team without rounding, whose role lets him use the web's
        /// dashboard, edit his own presence, use the work and vacation activities and pass a SW door
        /// into the area at any time.
        /// </summary>
        static World NewPerson()
        {
            // Everything is saved by one SaveChanges. The role, team and schedule are inserted
            // through navigation properties from the person reached by the duty.
            using (var ctx = new CsbehereDbContext())
            {
                var cat = new activitycategory { name = U("Test") };
                var w = new World
                {
                    area = new area { name = U("Budova") },
                    work = new activity { name = U("Práce"), activitycategory = cat, presencemode = PresenceMode.Level1active, passpresence = true, normalordering = 1 },
                    vacation = new activity { name = U("Dovolená"), activitycategory = cat, presencemode = PresenceMode.Vacation, blockpresence = true, normalordering = 2 },
                };
                // Covers every day from midnight to midnight, so access does not depend on the
                // test's hour.
                var allday = new weekschedule { name = U("Rozvrh") };
                foreach (EnumDay d in Enum.GetValues(typeof(EnumDay)))
                    allday.shifts.Add(new shift { weekday = d, fromtime = TimeSpan.Zero, totime = TimeSpan.Zero, hours = 24 });
                // swaccess_www and caneditownpresence, together with full Dashboard access, are
                // what the web actions used below require of the role.
                var role = new role { name = U("Zaměstnanec"), accesscontroltype = AccessControlLevel.Level2, swaccess_www = true, caneditownpresence = true };
                role.rolemoduleaccesses.Add(new rolemoduleaccess { modulename = "Dashboard", subitemaccesstype = SubItemAccessType.FullAccess });
                role.roleareas.Add(new rolearea { area = w.area, accesstype = AreaAccessType.AreaWeekSchedule, weekschedule = allday });
                role.activities.Add(w.work);
                role.activities.Add(w.vacation);
                var team = new team { name = U("Tým"), teamshiftmodelid = TeamShiftModel.Constant, worktimerounding = new worktimerounding { name = U("Zaokrouhlení") } };
                team.activities.Add(w.work);
                w.person = new person { firstname = "Eva", lastname = U("Dvořáková"), nick = U("ed"), team = team };
                // The token is generated before saving. WebTests.LoggedIn signs the browser in
                // with the person.
                w.person.GenerateLoginToken();
                w.person.roles.Add(role);
                // Add returns the entity, so the duty and door kept in World get their ids on
                // save.
                w.duty = ctx.personduties.Add(new personduty { person = w.person, name = "Úvazek", fromdate = new DateTime(2024, 1, 1), weekhours = 40, dayhours = 8, reportingtype = ReportingType.ReportingWithCountInDays, mealticketafterhours = 3 });
                w.door = ctx.authentdevices.Add(new authentdevice { name = U("Dveře"), devicetechid = DeviceTechId.SW, toarea = w.area });
                ctx.SaveChanges();
                return w;
            }
        }

        /// <summary>
        /// Posts with no body and blocks on the result.
        /// </summary>
        static string Post(WebFixture.Browser browser, string url) => WebFixture.Text(browser.PostAsync(url, null).Result);

        [Fact]
        public void W4_SaldoBoxesShowTodaysPresence()
        {
            var w = NewPerson();
            // A third of the minutes since midnight. For example, at 15:00 it is 900 / 3 = 300, so
            // the person enters at 05:00, leaves at 10:00, and today shows "5 h 0 min".
            var minutes = (int)(DateTime.Now - DateTime.Today).TotalMinutes / 3;
            using (var ctx = new CsbehereDbContext())
            {
                // The second pass has no area and no activity, so it ends the presence the first
                // one opened.
                foreach (var (at, area) in new[] { (DateTime.Today.AddMinutes(minutes), (int?)w.area.areaid), (DateTime.Today.AddMinutes(2 * minutes), null) })
                    ctx.authentications.Add(new authentication { personid = w.person.personid, requesttime = at, toareaid = area, activityid = area == null ? null : (int?)w.work.activityid, authtype = AuthType.Chip, dbwritetime = at });
                ctx.SaveChanges();
            }
            var browser = WebTests.LoggedIn(w.person);

            var boxes = WebFixture.Text(browser.GetAsync("Sessionless/ThisMonthPresence").Result);
            // Carriage returns are removed so the exact markup with its newline matches on any
            // line ending.
            Assert.Contains($"<span>Dnes</span>\n            <b>{minutes / 60} h {minutes % 60} min</b>", boxes.Replace("\r", ""));
            Assert.Contains("Saldo předchozích dnů", boxes);
            Assert.Contains("<b>" + w.work.name + "</b>", WebFixture.Text(browser.GetAsync("Attendance/TodayPresence").Result));
            Assert.Contains("Saldo za", WebFixture.Text(browser.GetAsync("Attendance/OtherMonthsPresence").Result));
        }

        [Fact]
        public void W5_TheSWEntryButtonPassesTheDoor()
        {
            var w = NewPerson();
            var browser = WebTests.LoggedIn(w.person);
            Assert.Contains("data-url=\"/Attendance/UserDevices\"", WebFixture.Text(browser.GetAsync("Attendance/Attendance").Result));
            Assert.Contains($"{w.door.name} ({w.area.name})", WebFixture.Text(browser.GetAsync("Attendance/UserDevices").Result));

            // The POST must report success, and the pass must be stored as a GUI-button
            // authentication into the door's area.
            Assert.Contains("Akce proběhla", Post(browser, "Attendance/OpenSWEntry?entryId=" + w.door.authentdeviceid));
            using (var ctx = new CsbehereDbContext())
                Assert.True(ctx.authentications.Any(a => a.personid == w.person.personid && a.toareaid == w.area.areaid && a.authtype == AuthType.GuiButtons));
        }

        [Fact]
        public void W6_W7_APresenceIsSavedShownEditedCanceledAndDeleted()
        {
            var w = NewPerson();
            var browser = WebTests.LoggedIn(w.person);
            // The first of this month, minus one month, plus nine days, so the 10th of the
            // previous month.
            var day = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1).AddDays(9);
            string Month() => WebFixture.Text(browser.GetAsync("Attendance/MonthView?month=" + day.ToString("yyyy-MM-01")).Result);
            // With no identifier a new presence is saved. With one, that presence is edited with
            // fillEnd=false. It runs from the given hour to 10:00 on the chosen day.
            string Save(string identifier, int from) => Post(browser, "Attendance/ShowEditDialog?editShowen=true&presenceUserID=" + w.person.personid
                + (identifier == null ? "" : "&fillEnd=false&base64=" + Uri.EscapeDataString(identifier))
                + $"&from=Custom&fromTime={day.AddHours(from):yyyy-MM-ddTHH:mm}&to=Custom&toTime={day.AddHours(10):yyyy-MM-ddTHH:mm}"
                + $"&area={w.area.areaid}&activity={w.work.activityid}&duty={w.duty.persondutyid}&note=");
            // Takes the base64 parameter of the first DeletePresence link in the month's HTML. It
            // is URL-decoded here so the callers can escape it again.
            string Identifier(string month) => WebUtility.UrlDecode(Regex.Match(month, "DeletePresence\\?base64=([^&]+)").Groups[1].Value);

            Assert.Contains("name=\"editShowen\"", Save(null, 8));
            var shown = Month();
            Assert.Contains("(08:00) – ", shown);
            Assert.Contains("(10:00)", shown);

            // Editing the shown presence moves its start to 07:00.
            Save(Identifier(shown), 7);
            Assert.Contains("(07:00) – ", Month());

            // Without confirmation CancelLast only asks. With it, the last edit is undone and the
            // start returns to 08:00.
            Assert.Contains("confirm-cancel-last", Post(browser, "Attendance/CancelLast?messageBoxShowen=false"));
            Assert.Contains("canceled", Post(browser, "Attendance/CancelLast?messageBoxShowen=true"));
            var restored = Month();
            Assert.Contains("(08:00) – ", restored);

            // Deletion also needs a second post with confirmation. Afterwards the month has no
            // DeletePresence link left.
            Assert.Contains("confirm-presence-delete", Post(browser, $"Attendance/DeletePresence?presenceUserId={w.person.personid}&messageBoxShowen=false&base64=" + Uri.EscapeDataString(Identifier(restored))));
            Assert.Contains("deleted", Post(browser, $"Attendance/DeletePresence?presenceUserId={w.person.personid}&messageBoxShowen=true&base64=" + Uri.EscapeDataString(Identifier(restored))));
            Assert.DoesNotContain("DeletePresence", Month());
        }

        [Fact]
        public void W8_ATwoDayVacationIsSaved_OneWithoutItsEndIsRefused_AnAuthorizedOneIsNotDeleted()
        {
            var w = NewPerson();
            var browser = WebTests.LoggedIn(w.person);
            // The 15th of the previous month.
            var from = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1).AddDays(14);
            // A null end date formats as an empty string, so dateTo is sent empty.
            string Vacation(DateTime? to) => Post(browser, $"Attendance/ShowVacationDialog?save=true&vtype=ManyDays&activity={w.vacation.activityid}&duty={w.duty.persondutyid}&dateFrom={from:yyyy-MM-dd}&dateTo={to:yyyy-MM-dd}");

            Assert.Contains("name=\"vtype\"", Post(browser, "Attendance/ShowVacationDialog?save=false&dateFrom=" + from.ToString("yyyy-MM-dd")));
            // A vacation without its end is refused with the end-before-start message.
            Assert.Contains("Prezence má čas ukončení před časem zahájení.", Vacation(null));
            Assert.Contains("saved", Vacation(from.AddDays(1)));
            int vacationid;
            using (var ctx = new CsbehereDbContext())
            {
                var vacation = ctx.vacations.Single(v => v.personduty.personid == w.person.personid);
                Assert.Equal((from, from.AddDays(1), w.vacation.activityid), (vacation.datefrom, vacation.dateto, vacation.activityid));
                vacationid = vacation.vacationid;
                // Authorizes the vacation directly in the database, so the web delete below is
                // refused and the row stays.
                ctx.TestAndAuthorizePresences(new int[0], new[] { vacationid }, null);
            }

            Assert.Contains("Tento blok je autorizován, nelze ho smazat.", Post(browser, $"Attendance/DeleteVacation?vacationID={vacationid}&messageBoxShowen=true"));
            using (var ctx = new CsbehereDbContext())
                Assert.True(ctx.vacations.Any(v => v.vacationid == vacationid));
        }
    }
}
