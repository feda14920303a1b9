/*
 * Scheduled import of people. It loads one Bakaláři setting, fetches students and staff through
 * BakalariContext, prefixes each ID with its person type and passes the list to ImportPeople,
 * returning its summary.
 */
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using MilaLio.Scheduling.Jobs;
using CSBeHereEFModel;
using ImportExportLib;
using static ImportExportLib.Import;
using Newtonsoft.Json;
using ImportExportLib.Bakalari;
using ImportExportLib.Bakalari.Messages;
using ImportExportLib.Bakalari.EntityTypes;


namespace brironex.Scheduling
{
    class BakalariDownloadPeopleJobImp : BakalariDownloadPeopleJob
    {
        public override (bool, string) DoJob(int? bakalarisettingid, int missingCourseHandlingStrategy)
        {

            using (var ctx = new CsbehereDbContext())
            {
                BakalariSetting bctx;
                // Without an ID the single settings row is used; Single throws if there are none
                // or several.
                if (bakalarisettingid != null)
                    bctx = ctx.BakalariSettings.Single(bs => bs.bakalarisettingid == bakalarisettingid.Value);
                else
                    bctx = ctx.BakalariSettings.Single();

                if (!bctx.ConnectionDataValid())
                    return (false, "Chybí přihlašovací údaje k systému Bakaláři");

                var directory = new BakalariContext(bctx.APIURL,bctx.APIUser,bctx.APIPassword);

                // The discarded team is passed only when DiscardPeople is on, so otherwise deleted
                // people are imported into their normal team.
                var peopleX = directory.LoadPeople(bctx.PupilsTeam, bctx.TeachersTeam, bctx.DoImportKeys, bctx.ChipImportFormat, 
                    bctx.FieldWithChip,
                    bctx.DiscardPeople ? bctx.DiscardedTeam : null);

                // An empty list ends the job as a success with a message, before ImportPeople is
                // called.
                if (!peopleX.Any())
                    return (true, "Nebyly importovány žádné záznamy. To může být způsobeno, že filtru neodpovídají žádné záznamy a nebo chybou volání služby.");

                foreach (Person person in peopleX)
                {
                    // Prefixes the ID with "Z" or "P" so a pupil and a staff member sharing a
                    // source ID stay distinct; export strips this first character again.
                    person.ID = person.PersonType + person.ID;
                }

                // The int argument is cast straight to MissingCourseHandlingStrategy, and chips
                // are imported only when DoImportKeys is set.
                ImportLog log = ImportPeople(peopleX, new ImportOptions { ImportChip = bctx.DoImportKeys }, 
                    bctx.persidsetid, bctx.AmbiguousTeam?.teamid, bctx.ObligatoryButEmptyPersonGroup?.persongroupid, (MissingCourseHandlingStrategy)missingCourseHandlingStrategy, false);

                return (true, log.Summary);
            }
        }
    }
}
