using System.Linq;
using CSBeHereEduPage;
using CSBeHereEFModel;
using OutsideHosts;
using Xunit;

namespace CSBeHere.Tests.Jobs
{
    public partial class JobTests
    {
        /// <summary>
        /// The port of appSetting EduPageUrl.
        /// </summary>
        const int EduPagePort = 47811;

        /// <summary>
        /// The one EduPageSettings row that the EduPage jobs take.
        /// </summary>
        static EduPageSetting TheEduPageSetting()
        {
            using (var ctx = new CsbehereDbContext())
            {
                EnsureGlobals(ctx);
                // SingleOrDefault reuses the row of an earlier test and throws if there are
                // several. Nothing is updated on reuse, because the port is fixed.
                var setting = ctx.EduPageSettings.SingleOrDefault() ?? ctx.EduPageSettings.Add(new EduPageSetting
                {
                    name = "EduPage", edupage_name = "skola", apikey = "klic", StudentPrefix = "S", TeacherPrefix = "T", DaysToExport = 7,
                    ChipImportFormat = ChipImportFormat.Full, DoImportKeys = true,
                    persidset = NewPersidset(ctx), StudentsTeam = NewTeam(ctx, "Žáci"), TeachersTeam = NewTeam(ctx, "Učitelé")
                });
                ctx.SaveChanges();
                return setting;
            }
        }

        [Fact]
        public void J5_EduPageDownloadPeople()
        {
            // ApiKey matches the setting's apikey.
            var edupage = new EduPageStandIn { ApiKey = "klic" };
            string course = U("3.C");
            edupage.Classes.Add(new EduPageStandIn.Class { Id = "c1", Name = course });
            // EkartyT1 carries the chip, and the student ends up with one key.
            edupage.Students.Add(new EduPageStandIn.Student { Id = "501", FirstName = "Lucie", LastName = "Nová", ClassId = "c1", EkartyT1 = "1234567" });
            edupage.Teachers.Add(new EduPageStandIn.Teacher { Id = "601", FirstName = "Karel", LastName = "Starý" });
            edupage.Start(EduPagePort);
            try
            {
                var setting = TheEduPageSetting();

                Run(typeof(EduPageDownloadPeopleJob));

                using (var ctx = new CsbehereDbContext())
                {
                    var people = People(ctx, setting.persidsetid).ToDictionary(p => ExtId(p, setting.persidsetid));
                    Assert.Equal(("Lucie", setting.StudentsTeamId, course), (people["S501"].firstname, (int?)people["S501"].teamid, people["S501"].persongroup.name));
                    Assert.Single(people["S501"].personkeys);
                    // T601 is built the same way from TeacherPrefix T.
                    Assert.Equal(setting.TeachersTeamId, people["T601"].teamid);
                }
            }
            finally
            {
                edupage.Stop();
            }
        }

        [Fact]
        public void J6_EduPageExportAuthentications()
        {
            var edupage = new EduPageStandIn { ApiKey = "klic" };
            edupage.Teachers.Add(new EduPageStandIn.Teacher { Id = "602", FirstName = "Petr", LastName = "Dvořák" });
            edupage.Start(EduPagePort);
            try
            {
                var setting = TheEduPageSetting();
                int[] passes;
                using (var ctx = new CsbehereDbContext())
                    passes = PersonWithPasses(ctx, setting.persidsetid, "T602");

                Run(typeof(EduPageExportAuthenticationsJob));

                // Ordered by time, the earlier pass becomes an entrance beep and the later one an
                // exit.
                Assert.Equal(new[] { ("602", "entrance"), ("602", "exit") }, edupage.Beeps.OrderBy(b => b.Time).Select(b => (b.TeacherId, b.Type)));
                Assert.True(Exported(passes));
            }
            finally
            {
                edupage.Stop();
            }
        }
    }
}
