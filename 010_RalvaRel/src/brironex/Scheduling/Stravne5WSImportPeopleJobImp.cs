/*
 * Imports people from a web service as a scheduled job, in a fixed order: find and validate the
 * settings row by id, read the service data, create the missing teams and person groups, look up
 * EvCisl by ParovaciID, then decode and import. An unknown id or bad settings returns false with a
 * message.
 */
using MilaLio;
using CSBeHereEFModel;
using RalvaRel;
using MilaLio.Scheduling.Jobs;
using static ImportExportLib.Import;
using ImportExportLib.Stravne;
using System.Collections.Generic;
using System.Linq;

namespace brironex.Scheduling
{
    class Stravne5WSImportPeopleJobImp : Stravne5WSImportPeopleJob
    {
        public override (bool success, string message) DoJob(int s5wssettingid)
        {
            using CsbehereDbContext ctx = new CsbehereDbContext();
            Stravne5WSSettings settings = ctx.Stravne5WSSettings.SingleOrDefault(s => s.s5wssettingid == s5wssettingid);

            if (settings == null)
                return (false, $"Nastavení stravné 5 WS import č. {s5wssettingid} nenalezeno");

            if (!settings.SettingsOK(out string settingsError))
                return (false, settingsError);

            // .Result blocks this thread until the asynchronous read finishes.
            var data = Stravne5WSData.ReadFromWS(settings).Result;
            data.GetTeamMap().CreateAndMapAllMissingTeams();
            data.GetPersongroupMap().CreateAllMissingPersonGroups();
            data.LookupEvCislByParovaciID();

            // Decode yields tuples, and only the first item (the person) of each is kept.
            List<IPerson> people = data.Decode().Select(pi => pi.Item1).ToList();
            var opts = Stravne5WSImport.CreateImportOptions(settings);

            // A course that doesn't exist yet is created rather than treated as an error.
            var log = ImportPeople(people, opts, (int)settings.persidsetid_evcislo, null, null, MissingCourseHandlingStrategy.Create, false);

            return (true, log.Summary);
        }
    }
}
