/*
 * Scheduled job that runs the pass-event export synchronously and reports how many events were
 * linked to the new export record.
 */
using MilaLio.Scheduling.Jobs;
using CSBeHereEFModel;
using ImportExportLib.Edookit;
using System.Linq;

namespace brironex.Scheduling
{
    class EdookitExportAuthenticationsJobImp : EdookitExportAuthenticationsJob
    {
        public override (bool, string) DoJob()
        {
            EdookitSetting edookitctx = new CsbehereDbContext().EdookitSettings.SingleOrDefault();
            if (edookitctx == null || !edookitctx.ConnectionFilled())
                return (false, "Edookit nastavení nejsou vyplněné");
            var exportTask = EdookitExport.ExportPruchodu(edookitctx, null);
            exportTask.Wait();
            var authenticationexport = exportTask.Result;
            // A null export means nothing to send, so the count falls back to 0; failed posts
            // throw out of Wait instead.
            return (true, $"Exportováno {authenticationexport?.authentications.Count ?? 0} průchodů");
        }
    }
}
