/*
 * Sends recent student and teacher authentications to EduPage. The sent set is then recorded as
 * one export row linked to those authentications, and the row is returned.
 */
using ImportExportLib;
using System;
using CSBeHereEFModel;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using static ImportExportLib.PresenceExport;

namespace CSBeHereEduPage
{
    public class EduPageExport
    {
        public async static Task<authenticationexport> ExportPruchodu(EduPageSetting edupagectx, int? initedByPersonID)
        {

            using (var ctx = new CsbehereDbContext())
            {
                // The window runs from now minus DaysToExport up to now, so 7 gives the last seven
                // days. Only IDs with the teacher or student prefix are kept.
                List<IAuthentication> auths = QueryAuthentications(ctx, edupagectx.persidsetid, DateTime.Now.AddDays(-edupagectx.DaysToExport), DateTime.Now).Where(a => a.PersonID.StartsWith(edupagectx.TeacherPrefix) || a.PersonID.StartsWith(edupagectx.StudentPrefix)).ToList();
                // With nothing to send, null is returned and no export row is created.
                if (!auths.Any())
                    return null;
                authenticationexport export = new authenticationexport { exportdate = DateTime.Now, personid = initedByPersonID };
                ctx.authenticationexports.Add(export);
                var authids = auths.Select(a => a.AuthenticationID).ToList();
                // Loads the matching authentication rows by id so they can be attached to the new
                // export.
                foreach (var auth in ctx.authentications.Where(a => authids.Contains(a.authenticationid)).ToList())
                {
                    export.authentications.Add(auth);
                }
                // The post runs before SaveChanges, so an exception from EduPage leaves the export
                // unsaved.
                await EduPageAccess.WriteBeeps(edupagectx, auths);
                ctx.SaveChanges();
                return export;
            }
        }
    }
}
