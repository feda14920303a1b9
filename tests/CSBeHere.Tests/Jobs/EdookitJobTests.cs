using System.Linq;
using CSBeHereEFModel;
using MilaLio.Scheduling.Jobs;
using OutsideHosts;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        /// <summary>
        /// The one EdookitSettings row that the Edookit jobs take, pointed at the stand-in.
        /// </summary>
        static EdookitSetting TheEdookitSetting(int port)
        {
            // The returned entity is read only for its ids after this context is disposed.
            using (var ctx = new CsbehereDbContext())
            {
                EnsureGlobals(ctx);
                // SingleOrDefault reuses a row that an earlier test stored, and it throws if there
                // are several rows, so these tests must keep to this one.
                var setting = ctx.EdookitSettings.SingleOrDefault() ?? ctx.EdookitSettings.Add(new EdookitSetting
                {
                    name = "Edookit", APIUser = "skola", APIPassword = "heslo", DaysToExport = 7, ChipImportFormat = ChipImportFormat.Full, DoImportKeys = true,
                    persidset = NewPersidset(ctx), PupilsTeam = NewTeam(ctx, "Žáci"), EmployeesTeam = NewTeam(ctx, "Zaměstnanci")
                });
                setting.APIURL = $"http://127.0.0.1:{port}";
                ctx.SaveChanges();
                return setting;
            }
        }

        [Fact]
        public void J3_EdookitDownloadPeople()
        {
            var edookit = new EdookitStandIn { UserSign = "skola", UserPass = "heslo" };
            string course = U("2.B");
            edookit.Tridy.Add(new EdookitStandIn.Trida { PkTrida = 1, Zkratka = course });
            edookit.Zaci.Add(new EdookitStandIn.Zak { PkZak = 201, Jmeno = "Tomáš", Prijmeni = "Krátký", Karta = "1234567", KartaCislo = "K1", PkTrida = 1, AktivniEvidence = true });
            // This pupil is not in active records, and the assertions below expect no person for
            // id 202.
            edookit.Zaci.Add(new EdookitStandIn.Zak { PkZak = 202, Jmeno = "Ota", Prijmeni = "Bývalý", AktivniEvidence = false });
            // The person is keyed by PkPracovnik 301, not by OsobniCislo.
            edookit.Pracovnici.Add(new EdookitStandIn.Pracovnik { PkPracovnik = 301, Jmeno = "Iva", Prijmeni = "Dlouhá", OsobniCislo = "9", AktivniEvidence = true });
            int port = FreePort();
            edookit.Start(port);
            try
            {
                var setting = TheEdookitSetting(port);

                // No parameters are passed, because the job finds its one settings row itself.
                Run(typeof(EdookitDownloadPeopleJob));

                using (var ctx = new CsbehereDbContext())
                {
                    var people = People(ctx, setting.persidsetid).ToDictionary(p => ExtId(p, setting.persidsetid));
                    Assert.DoesNotContain("202", people.Keys);
                    // The pupil is keyed by PkZak 201 with no prefix.
                    Assert.Equal(("Tomáš", setting.PupilsTeamId, course), (people["201"].firstname, (int?)people["201"].teamid, people["201"].persongroup.name));
                    Assert.Single(people["201"].personkeys);
                    Assert.Equal(setting.EmployeesTeamId, people["301"].teamid);
                }
            }
            finally
            {
                edookit.Stop();
            }
        }

        [Fact]
        public void J4_EdookitExportAuthentications()
        {
            var edookit = new EdookitStandIn { UserSign = "skola", UserPass = "heslo" };
            edookit.Zaci.Add(new EdookitStandIn.Zak { PkZak = 203, Jmeno = "Petr", Prijmeni = "Dvořák", AktivniEvidence = true });
            int port = FreePort();
            edookit.Start(port);
            try
            {
                var setting = TheEdookitSetting(port);
                int[] passes;
                using (var ctx = new CsbehereDbContext())
                    passes = PersonWithPasses(ctx, setting.persidsetid, "203");

                Run(typeof(EdookitExportAuthenticationsJob));

                // Ordered by time, the earlier pass is sent with Smer P and the later one with O.
                Assert.Equal(new[] { ("203", "P"), ("203", "O") }, edookit.Pruchody.OrderBy(p => p.Cas).Select(p => (p.PkUzivatel, p.Smer)));
                Assert.True(Exported(passes));
            }
            finally
            {
                edookit.Stop();
            }
        }
    }
}
