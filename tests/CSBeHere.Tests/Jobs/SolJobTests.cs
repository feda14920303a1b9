using System.Linq;
using System.Net;
using CSBeHereEFModel;
using MilaLio.Scheduling.Jobs;
using OutsideHosts;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        /// <summary>
        /// The SOL stand-in serves HTTPS with its own certificate.
        /// </summary>
        static SolStandIn StartSol(out int port)
        {
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            // User and Password match the APIUser and APIPassword that NewSolSetting stores.
            var sol = new SolStandIn { User = "skola", Password = "heslo" };
            port = FreePort();
            sol.Start(port);
            return sol;
        }

        /// <summary>
        /// The row is added but not saved. The caller's SaveChanges fills solsettingid and the ids
        /// of the new teams and numbering set.
        /// </summary>
        static SOLSetting NewSolSetting(CsbehereDbContext ctx, int port) => ctx.SOLSettings.Add(new SOLSetting
        {
            name = U("SOL"), APIURL = $"https://127.0.0.1:{port}/", APIUser = "skola", APIPassword = "heslo", ImportName = true, ImportCourse = true, ImportChip = true,
            ChipImportFormat = ChipImportFormat.Full, DaysToExport = 7, persidset = NewPersidset(ctx),
            PupilsTeam = NewTeam(ctx, "Žáci"), TeachersTeam = NewTeam(ctx, "Učitelé"), OthersTeam = NewTeam(ctx, "Ostatní"), AmbiguousTeam = NewTeam(ctx, "Nejasní")
        });

        [Fact]
        public void J7_SolDownloadPeople()
        {
            var sol = StartSol(out int port);
            string course = U("4.D");
            // The assertions below show that OsobaTyp S lands in PupilsTeam and U lands in
            // TeachersTeam.
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "S1", Jmeno = "Adam", Prijmeni = "Rychlý", Trida = course, Karta = "1234567", OsobaTyp = "S" });
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "U1", Jmeno = "Věra", Prijmeni = "Pomalá", OsobaTyp = "U" });
            // This record carries Blokace A, and S2 is absent from the result.
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "S2", Jmeno = "Jan", Prijmeni = "Blokovaný", OsobaTyp = "S", Blokace = "A" });
            // skipped, and so not saved: a new ID with two differing records, a pupil without the class his team requires
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "S4", Jmeno = "Eva", Prijmeni = "Dvojitá", Trida = course, OsobaTyp = "S" });
            // This is a second record under the same new ID S4 with a different first name, and
            // neither S4 record is saved.
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "S4", Jmeno = "Iva", Prijmeni = "Dvojitá", Trida = course, OsobaTyp = "S" });
            // This pupil has no Trida, while the pupils team is set below to require a group.
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "S5", Jmeno = "Ota", Prijmeni = "Bez třídy", OsobaTyp = "S" });
            try
            {
                SOLSetting setting;
                using (var ctx = new CsbehereDbContext())
                {
                    EnsureGlobals(ctx);
                    setting = NewSolSetting(ctx, port);
                    // requiresgroup is what makes the classless S5 get skipped.
                    setting.PupilsTeam.requiresgroup = true;
                    ctx.SaveChanges();
                }

                Run(typeof(SolDownloadPeopleJob), ("solsettingid", setting.solsettingid));

                using (var ctx = new CsbehereDbContext())
                {
                    var people = People(ctx, setting.persidsetid).ToDictionary(p => ExtId(p, setting.persidsetid));
                    // Of the six records, only S1 and U1 remain.
                    Assert.Equal(new[] { "S1", "U1" }, people.Keys.OrderBy(k => k));
                    Assert.Equal(("Adam", setting.PupilsTeamId, course), (people["S1"].firstname, (int?)people["S1"].teamid, people["S1"].persongroup.name));
                    Assert.Single(people["S1"].personkeys);
                    Assert.Equal(setting.TeachersTeamId, people["U1"].teamid);
                }
            }
            finally
            {
                sol.Stop();
            }
        }

        [Fact]
        public void J8_SolExportAuthentications()
        {
            var sol = StartSol(out int port);
            sol.People.Add(new SolStandIn.Osoba { OsobaId = "S3", Jmeno = "Petr", Prijmeni = "Dvořák", OsobaTyp = "S" });
            try
            {
                SOLSetting setting;
                int[] passes;
                using (var ctx = new CsbehereDbContext())
                {
                    setting = NewSolSetting(ctx, port);
                    ctx.SaveChanges();
                    // This comes after SaveChanges so that setting.persidsetid is already filled.
                    // PersonWithPasses saves its own rows.
                    passes = PersonWithPasses(ctx, setting.persidsetid, "S3");
                }

                Run(typeof(SolExportAuthenticationsJob), ("solsettingid", setting.solsettingid));

                // Both passes go out under ID S3, with Entry true for the earlier pass and false
                // for the later one.
                Assert.Equal(new[] { ("S3", true), ("S3", false) }, sol.Passages.OrderBy(p => p.Time).Select(p => (p.ID, p.Entry)));
                Assert.True(Exported(passes));
            }
            finally
            {
                sol.Stop();
            }
        }
    }
}
