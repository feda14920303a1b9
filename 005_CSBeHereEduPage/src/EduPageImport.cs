/*
 * Maps EduPage base data to importable persons. Each student and teacher becomes a SimplePerson
 * whose ID is the role prefix plus the EduPage id, with the team taken from the settings; students
 * also get their class name as group. The ekarty_t1 card value is decoded with the configured chip
 * format. A value that fails to decode is dropped with a warning and does not abort the import.
 * Both sequences are lazy, so warnings are added only when the persons are enumerated, and again
 * on each later enumeration.
 */
using CSBeHereEFModel;
using ImportExportLib;
using static ImportExportLib.Import;
using System.Linq;
using System.Collections.Generic;

namespace CSBeHereEduPage
{
    public static class EduPageImport
    {
        public static (IEnumerable<IPerson> persons, IEnumerable<string> warnings) GetPersons(EduPageSetting edupagectx, basedata basedata)
        {
            var varovani = new List<string>();
            // Lookup from class id to class name. Duplicate class ids make ToDictionary throw. A
            // student whose classid is not listed throws KeyNotFoundException when enumerated.
            var tridydict = basedata.classes.ToDictionary(c => c.id, c => c.name);
            var studenti = basedata.students.Select(s =>
            {
                byte[] data;
                try
                {
                    // Any exception from decoding is caught below.
                    data = GetKeyBytes_EmptyAware(s.ekarty_t1, edupagectx.ChipImportFormat);
                }
                catch
                {
                    data = null;
                    varovani.Add($"Student {s.id} {s.firstname} {s.lastname} má přiřazenou nedekóvatelnou kartu {s.ekarty_t1}, importován bez karty");
                }
                // Keys is an empty array, not null, when there is no usable card. Otherwise it
                // holds one key tagged with the chip format's technology id, the bytes and the raw
                // text.
                return new SimplePerson
                {
                    ID = edupagectx.StudentPrefix + s.id,
                    FirstName = s.firstname,
                    LastName = s.lastname,
                    Group = tridydict[s.classid],
                    Keys = (data == null ? new keyinfo[0] : new keyinfo[] { new keyinfo(GetKeyTechId(edupagectx.ChipImportFormat), data, s.ekarty_t1) }),
                    TeamId = edupagectx.StudentsTeam.teamid,
                };
            });
            var ucitele = basedata.teachers.Select(t =>
            {
                byte[] data;
                try
                {
                    data = GetKeyBytes_EmptyAware(t.ekarty_t1, edupagectx.ChipImportFormat);
                }
                catch
                {
                    data = null;
                    varovani.Add($"Učitel {t.id} {t.firstname} {t.lastname} má přiřazenou nedekóvatelnou kartu {t.ekarty_t1}, importován bez karty");
                }
                return new SimplePerson
                {
                    ID = edupagectx.TeacherPrefix + t.id,
                    FirstName = t.firstname,
                    LastName = t.lastname,
                    Keys = (data == null ? new keyinfo[0] : new keyinfo[] { new keyinfo(GetKeyTechId(edupagectx.ChipImportFormat), data, t.ekarty_t1) }),
                    TeamId = edupagectx.TeachersTeam.teamid,

                };
            });
            return (studenti.Concat(ucitele), varovani);
        }
    }
}
