/*
 * Scheduled job that checks the EduPage settings row and runs the authentication export. It
 * reports how many authentications were sent.
 */
using CSBeHereEduPage;
using static ImportExportLib.Import;
using static ImportExportLib.PresenceExport;
using MilaLio.Scheduling;
using System.Linq;
using ImportExportLib;
using CSBeHereEFModel;

namespace CSBeHereEduPage
{
    public class EduPageExportAuthenticationsJob : ATypedBase
    {
        public override (bool, string) DoJob()
        {
            var edupagectx = new CsbehereDbContext().EduPageSettings.SingleOrDefault();
            if (edupagectx == null)
                return (false, "EduPage není nakonfigurován");
            if (edupagectx.apikey == null)
                return (false, "EduPage - chybí API KEY");
            if (edupagectx.edupage_name == null)
                return (false, "EduPage - chybí edupage_name");
            var export = EduPageExport.ExportPruchodu(edupagectx, null).Result;
            // A null export means nothing fell in the window, and it is reported as 0.
            return (true, $"Exportováno {export?.authentications.Count ?? 0} průchodů");
        }
    }
}
