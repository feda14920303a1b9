/*
 * Talks to the Bakaláři web API over HTTP with Basic authentication. LoadPeople fetches the
 * student and staff lists as JSON and tags each Person with its team, type and chip settings for
 * import. PrepareAndUploadPresence sets each authentication's person type and ID, then
 * UploadPresence posts them as passages and records the export in the database. Each call builds
 * its own HttpClient from the stored factory and disposes it when done.
 */
using CSBeHereEFModel;
using ImportExportLib.Bakalari.EntityTypes;
using ImportExportLib.Bakalari.Messages;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace ImportExportLib.Bakalari
{
    public class BakalariContext
    {
        /// <summary>
        /// A factory rather than a shared client: each call returns a new, configured HttpClient
        /// that the caller owns and must dispose.
        /// </summary>
        private readonly Func<HttpClient> GetHttpClient;

        public BakalariContext(string url, string login, string password)
        {
            GetHttpClient = () =>
            {

                var client = new HttpClient() { BaseAddress = new Uri(url) };

                // Basic credentials are the ASCII bytes of "login:password", Base64-encoded into
                // the Authorization header.
                var authenticationBytes = System.Text.Encoding.ASCII.GetBytes(login + ":" + password);

                //this tool requires JSON
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authenticationBytes));
                
                return client;
            };
        }        

        public IEnumerable<Person> LoadPeople(team studentsTeam, team staffTeam, bool importchips, ChipImportFormat chipimportformat, 
            string fieldwithchip, team discardedTeam)
        {
            // The chip field is requested only when chips are imported. For example, fieldwithchip
            // "Chip" gives "common/students?Fields=Chip"; otherwise the bare path is used.
            var stringqueryoptions = importchips ? "?Fields=" + fieldwithchip : "";
            
            StudentsReply studentsreply;
            StaffReply staffreply;
            {
                string stringresponse1, stringresponse2;                
                using (var m = GetHttpClient())
                {
                    // The students request starts first and keeps running while the staff request
                    // is waited on, so both are in flight at once. The students result is
                    // collected before the first client is disposed.
                    var studentstask = m.GetStringAsync("common/students" + stringqueryoptions);
                    using (var m2 = GetHttpClient())
                        stringresponse2 = m2.GetStringAsync("common/staff" + stringqueryoptions).Result;
                    stringresponse1 = studentstask.Result;
                }

                studentsreply = JsonConvert.DeserializeObject<StudentsReply>(stringresponse1);
                foreach (var person in studentsreply.Students)
                {
                    // A deleted person goes to the discarded team, with ForceTeam set, only when a
                    // discarded team was given. With null, deleted people are placed in the normal
                    // team like everyone else.
                    if (discardedTeam != null && person.Deleted)
                    {
                        person.TeamId = discardedTeam.teamid;
                        person.ForceTeam = true;
                    }
                    else
                        person.TeamId = studentsTeam.teamid;
                    // Type "Z" marks students and "P" marks staff; the download job later prefixes
                    // IDs with this letter.
                    person.PersonType = "Z";
                    person.PersonChipFormat = chipimportformat;
                    person.FieldWithChip = fieldwithchip;
                }
                staffreply = JsonConvert.DeserializeObject<StaffReply>(stringresponse2);
                foreach (var person in staffreply.Staff)
                {
                    if (discardedTeam != null && person.Deleted)
                    {
                        person.TeamId = discardedTeam.teamid;
                        person.ForceTeam = true;
                    }
                    else
                        person.TeamId = staffTeam.teamid;
                    person.PersonType = "P";
                    person.PersonChipFormat = chipimportformat;
                    person.FieldWithChip = fieldwithchip;
                }
            }
            return new List<Person>(studentsreply.Students.Concat(staffreply.Staff));
        }        

        public async Task<string> PrepareAndUploadPresence(BakalariSetting bakalarictx, IEnumerable<IAuthentication> authentications, int? initedByPersonID = null)
        {
            foreach(var a in authentications)
            {
                // With ExportIdsInclusiveFirstChar, every authentication is sent as type "Z" with
                // its ID unchanged. Otherwise the first character of PersonID is split off as the
                // type, so "P123" becomes type "P" and ID "123"; this needs at least one
                // character. The objects passed in are changed in place.
                if(bakalarictx.ExportIdsInclusiveFirstChar)
                {
                    a.PersonType = "Z";
                }
                else
                {
                    a.PersonType = a.PersonID.Substring(0, 1);
                    a.PersonID = a.PersonID.Substring(1);
                }                
            }
            return await UploadPresence(authentications, initedByPersonID);
        }

        public async Task<string> UploadPresence(IEnumerable<IAuthentication> authentications, int? initedByPersonID = null)
        {
            using (var ctx = new CsbehereDbContext())
            {
                var stringContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new WritePresenceRequest
                {
                    Data = authentications.Select(a => new Presence(a)).ToList(),                    
                }), Encoding.UTF8, "application/json");
                // Removes the charset parameter that StringContent adds, so the Content-Type sent
                // is plain application/json.
                stringContent.Headers.ContentType.CharSet = null;

                using (var http = GetHttpClient())
                {
                    var r = await http.PostAsync($"access/new-passages", stringContent).ConfigureAwait(false);
                    var b = r.Content.ReadAsStringAsync();
                    // A non-success status throws with the response body as the message, and no
                    // export record is written.
                    if (!r.IsSuccessStatusCode)
                    {
                        throw new Exception(b.Result);
                    }
                    else
                    {
                        // After a successful post, the database rows matching the uploaded
                        // AuthenticationIDs are linked to a new export record. The record is
                        // stamped with the current time and the initiating person, if any.
                        var export = new authenticationexport
                        {
                            authentications = ctx.authentications.Join(authentications.Select(au => au.AuthenticationID), a => a.authenticationid, ea => ea, (a, ea) => a).ToList(),
                            exportdate = DateTime.Now,
                            personid = initedByPersonID
                        };
                        ctx.authenticationexports.Add(export);
                        ctx.SaveChanges();
                        return await b;
                    }
                }
            }
        }
    }
}
