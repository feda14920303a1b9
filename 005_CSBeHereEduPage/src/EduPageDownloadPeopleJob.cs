/*
 * Scheduled job that downloads the people list from EduPage and imports it as persons. It reads
 * the EduPage settings row and returns failure with a message when the row or a required field is
 * missing. It then fetches base data, maps it to persons and warnings, and runs the people import.
 * The warnings and the import summary form the success message.
 */
using System;
using CSBeHereEduPage;
using static ImportExportLib.Import;
using static ImportExportLib.PresenceExport;
using MilaLio.Scheduling;

using CSBeHereEFModel;
using ImportExportLib;
using System.Linq;

namespace CSBeHereEduPage
{
    public class EduPageDownloadPeopleJob : ATypedBase
    {
        public override (bool, string) DoJob()
        {
            // SingleOrDefault throws if the table holds more than one settings row.
            var edupagectx = new CsbehereDbContext().EduPageSettings.SingleOrDefault();
            if (edupagectx == null)
                return (false, "EduPage není nakonfigurován");
            if (edupagectx.apikey == null)
                return (false, "EduPage - chybí API KEY");
            if (edupagectx.edupage_name == null)
                return (false, "EduPage - chybí edupage_name");
            if (edupagectx.StudentsTeam == null)
                return (false, "Chybí kategorie studenti");
            if (edupagectx.TeachersTeam == null)
                return (false, "Chybí kategorie učitelé");
            basedata basedata = EduPageAccess.ReadBaseData(edupagectx).Result;
            (var persons, var warnings) = EduPageImport.GetPersons(edupagectx, basedata);
            // ToList enumerates the lazy person sequence, and that enumeration is what fills the
            // warnings list. It must therefore run before warnings is read below.
            var res = ImportExportLib.Import.ImportPeople(persons.ToList(),
                new ImportOptions
                {
                    ImportChip = edupagectx.DoImportKeys,
                }, edupagectx.persidsetid, null,
                edupagectx.ObligatoryButEmptyPersonGroup?.persongroupid, MissingCourseHandlingStrategy.Create, false);
            return (true, (warnings.Any() ? string.Join(Environment.NewLine, warnings) + Environment.NewLine : "") + res.Summary);
        }
    }
}
