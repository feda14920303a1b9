/*
 * Scheduled job that loads the single settings row, downloads classes first, then pupils and staff
 * in parallel, and imports the active people in one call. It returns false with a message when
 * settings are missing or incomplete, otherwise true with both problem lists followed by the
 * import log summary.
 */
using System;
using MilaLio.Scheduling.Jobs;
using CSBeHereEFModel;
using ImportExportLib;
using ImportExportLib.Edookit;
using static ImportExportLib.Import;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace brironex.Scheduling
{
    class EdookitDownloadPeopleJobImp : EdookitDownloadPeopleJob
    {
        public override (bool, string) DoJob()
        {
            // The pupils' and the employees' downloads below run at once and read their teams: a
            // context cannot load them lazily on two threads.
            EdookitSetting edookitctx = new CsbehereDbContext().EdookitSettings.Include(s => s.PupilsTeam).Include(s => s.EmployeesTeam).SingleOrDefault();
            if (edookitctx == null || !edookitctx.ConnectionFilled())
                return (false, "Edookit nastavení nejsou vyplněné");

            // Classes come first because the pupil download resolves class keys through this map;
            // a repeated PkTrida makes ToDictionary throw.
            var trydy = EdookitImport.ImportTrid(edookitctx);
            trydy.Wait();
            var trydycache = trydy.Result.ToDictionary(t => t.PkTrida, t => t.Zkratka);

            var zaci = EdookitImport.ImportZaku(edookitctx, trydycache);
            var pracovnici = EdookitImport.ImportPracovniku(edookitctx);
            // Blocks until both downloads finish; a failure in either surfaces here as an
            // AggregateException.
            Task.WaitAll(zaci, pracovnici);
            var (iZaci, iZakiProblems) = zaci.Result;
            var (iPracovnici, iPracovnikyProblems) = pracovnici.Result;

            // Inactive pupils and staff are filtered out here, so only active ones reach the
            // import.
            var log = Import.ImportPeople(iZaci.Where(z => z.AktivniEvidence).Cast<IPerson>().Concat(iPracovnici.Where(p => p.AktivniEvidence)), new ImportOptions { ImportChip = edookitctx.DoImportKeys }, edookitctx.persidsetid, null, edookitctx.ObligatoryButEmptyPersonGroup?.persongroupid, MissingCourseHandlingStrategy.Create, false);

            return (true, string.Join(Environment.NewLine, iZakiProblems.Concat(iPracovnikyProblems)) + Environment.NewLine + log.Summary);
        }
    }
}
