using System.Linq;
using CSBeHereEFModel;
using MilaLio.Scheduling.Jobs;
using OutsideHosts;
using QuasaTia;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        [Fact]
        public void J1_BakalariDownloadPeople()
        {
            var bakalari = new BakalariStandIn { Login = "skola", Password = "heslo" };
            // U appends a random suffix, so this class name cannot clash with rows left by other
            // tests in the shared database.
            string course = U("1.A");
            // Karta is the field that FieldWithChip names below, and the person ends up with
            // exactly one key made from it.
            bakalari.Students.Add(new BakalariStandIn.Person { ID = "101", FirstName = "Eva", LastName = "Malá", ClassName = course, ExtraItems = { ["Karta"] = "1234567" } });
            bakalari.Staff.Add(new BakalariStandIn.Person { ID = "7", FirstName = "Jana", LastName = "Velká", ExtraItems = { ["Karta"] = "7654321" } });
            // FreePort returns a port that the system reported as free when it was asked.
            int port = FreePort();
            bakalari.Start(port);
            try
            {
                var setting = new BakalariSetting { name = U("Bakaláři"), APIURL = $"http://127.0.0.1:{port}/", APIUser = "skola", APIPassword = "heslo", DaysToExport = 7, ChipImportFormat = ChipImportFormat.Full, FieldWithChip = "Karta", DoImportKeys = true };
                using (var ctx = new CsbehereDbContext())
                {
                    // EnsureGlobals gives imported chips a default key category.
                    EnsureGlobals(ctx);
                    setting.persidset = NewPersidset(ctx);
                    setting.PupilsTeam = NewTeam(ctx, "Žáci");
                    setting.TeachersTeam = NewTeam(ctx, "Učitelé");
                    ctx.BakalariSettings.Add(setting);
                    // SaveChanges fills setting.bakalarisettingid, which is then passed to the
                    // job.
                    ctx.SaveChanges();
                }

                // Execute stores every parameter as text in the job data map, so the strategy is
                // passed as its int value. The class name is new and unique, so the persongroup
                // assertion below only holds if the job created that class.
                Run(typeof(BakalariDownloadPeopleJob), ("bakalarisettingid", setting.bakalarisettingid), ("missingCourseHandlingStrategy", (int)ImportExportLib.Import.MissingCourseHandlingStrategy.Create));

                using (var ctx = new CsbehereDbContext())
                {
                    // People are keyed by their external id in the setting's numbering set.
                    var people = People(ctx, setting.persidsetid).ToDictionary(p => ExtId(p, setting.persidsetid));
                    // Staff id 7 is stored as P7 and student id 101 as Z101.
                    Assert.Equal(new[] { "P7", "Z101" }, people.Keys.OrderBy(k => k));
                    Assert.Equal(("Eva", "Malá", setting.PupilsTeamId, course), (people["Z101"].firstname, people["Z101"].lastname, (int?)people["Z101"].teamid, people["Z101"].persongroup.name));
                    Assert.Equal(setting.TeachersTeamId, people["P7"].teamid);
                    Assert.Single(people["Z101"].personkeys);
                    Assert.Single(people["P7"].personkeys);
                }
            }
            finally
            {
                bakalari.Stop();
            }
        }

        [Fact]
        public void J2_BakalariExportAuthentications()
        {
            var bakalari = new BakalariStandIn { Login = "skola", Password = "heslo" };
            int port = FreePort();
            bakalari.Start(port);
            try
            {
                // Only passes are exported here, so no teams or key import are set.
                var setting = new BakalariSetting { name = U("Bakaláři"), APIURL = $"http://127.0.0.1:{port}/", APIUser = "skola", APIPassword = "heslo", DaysToExport = 7, ChipImportFormat = ChipImportFormat.Full };
                int[] passes;
                using (var ctx = new CsbehereDbContext())
                {
                    setting.persidset = NewPersidset(ctx);
                    ctx.BakalariSettings.Add(setting);
                    ctx.SaveChanges();
                    passes = PersonWithPasses(ctx, setting.persidsetid, "Z101").Concat(PersonWithPasses(ctx, setting.persidsetid, "P7")).ToArray();
                }

                Run(typeof(BakalariExportAuthenticationsJob), ("bakalarisettingid", setting.bakalarisettingid));

                // Ordered by time, each person's earlier pass is sent with Direction 1 and the
                // later one with 0. The prefix of the external id goes out as UserType.
                Assert.Equal(new[] { ("101", "Z", "1"), ("101", "Z", "0"), ("7", "P", "1"), ("7", "P", "0") }, bakalari.Passages.OrderBy(p => p.UserID).ThenBy(p => p.DateAndTime).Select(p => (p.UserID, p.UserType, p.Direction)));
                // Exported holds only when every one of these passes has an
                // authenticationexportid.
                Assert.True(Exported(passes));
            }
            finally
            {
                bakalari.Stop();
            }
        }

        /// <summary>
        /// A refused export fails the run with its exception logged and leaves the passes to export.
        /// </summary>
        [Fact]
        public void J2_BakalariExportRefused()
        {
            var bakalari = new BakalariStandIn { Login = "skola", Password = "jine" };
            int port = FreePort();
            bakalari.Start(port);
            try
            {
                var setting = new BakalariSetting { name = U("Bakaláři"), APIURL = $"http://127.0.0.1:{port}/", APIUser = "skola", APIPassword = "heslo", DaysToExport = 7, ChipImportFormat = ChipImportFormat.Full };
                int[] passes;
                using (var ctx = new CsbehereDbContext())
                {
                    setting.persidset = NewPersidset(ctx);
                    ctx.BakalariSettings.Add(setting);
                    ctx.SaveChanges();
                    passes = PersonWithPasses(ctx, setting.persidsetid, "Z102");
                }

                // Execute, unlike Run, does not assert success, which lets the failed run be
                // inspected.
                var info = Execute(typeof(BakalariExportAuthenticationsJob), ("bakalarisettingid", setting.bakalarisettingid));

                Assert.False(info.success);
                Assert.Contains("Unauthorized", info.exceptionlog.exceptionlog1);
                Assert.Empty(bakalari.Passages);
                Assert.False(Exported(passes));
            }
            finally
            {
                bakalari.Stop();
            }
        }
    }
}
