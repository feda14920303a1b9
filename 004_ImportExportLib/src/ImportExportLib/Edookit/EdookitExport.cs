/*
 * Sends recent pass events of one person-id set to the remote API, one Pruchod XML document per
 * event, and records which were sent. ExportPruchodu queries events from DaysToExport days ago
 * until now and returns null when there are none. Otherwise it adds a new authenticationexport row
 * and, after each successful post, links the original authentication to it and saves. Failed posts
 * are collected and rethrown together as an AggregateException after the loop, so events already
 * sent stay recorded.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace ImportExportLib.Edookit
{
    public static class EdookitExport
    {
        public static async Task<authenticationexport> ExportPruchodu(EdookitSetting edookitctx, int? initedByPersonID) {
            using (var ctx = new CsbehereDbContext()) {
                var auths = PresenceExport.QueryAuthentications(ctx, edookitctx.persidset.persidsetid, DateTime.Now.AddDays(-edookitctx.DaysToExport), DateTime.Now);
                if(!auths.Any())
                    return null;
                var eka = new EdookitAccess(edookitctx.APIURL, edookitctx.APIUser, edookitctx.APIPassword);
                var export = new authenticationexport(){ exportdate = DateTime.Now, personid = initedByPersonID };
                ctx.authenticationexports.Add(export);
                List<Exception> exceptions = new List<Exception>();
                foreach(var auth in auths)
                {
                    // The tracked entity is loaded so it can be linked to the export and so its
                    // device and terminal links can be read for Hlavni.
                    var originalauth = await ctx.authentications.SingleAsync(a => a.authenticationid == auth.AuthenticationID);
                    // Hlavni is 0 only when the event came through a device or a terminal button
                    // and neither the controller nor the terminal has an external id; it is 1
                    // otherwise, including when neither link exists.
                    var doc = new XDocument(
                        new XElement("Pruchod",
                            new XElement("PkUzivatel", auth.PersonID),
                            new XElement("TypUzivatele", ""),
                            new XElement("Datum", auth.Time.ToString("yyyy-MM-dd")),
                            new XElement("Cas", auth.Time.ToString("HH:mm:ss")),
                            new XElement("Smer", auth.IsEntry ? "P" : "O"),
                            new XElement("Hlavni", (originalauth.authentdevice != null || originalauth.terminal_buttons != null) && string.IsNullOrEmpty(originalauth.authentdevice?.controller?.externalid) && string.IsNullOrEmpty(originalauth.terminal_buttons?.terminal?.externalid) ? "0" : "1"),
                            new XElement("BranaId", auth.GatewayID),
                            new XElement("CteckaId", auth.GatewayID))
                    );                      
                    // Utf8StringWriter makes the serialized text declare utf-8, matching the UTF-8
                    // content that post sends.
                    using (var sw = new Utf8StringWriter())                    
                    {
                        doc.Save(sw);
                        var data = sw.ToString();
                        try
                        {
                            await eka.post("pruchody", data);                            
                        } catch (Exception ex)
                        {
                            exceptions.Add(ex);
                            // Skips linking and saving, so a failed event is not recorded as
                            // exported.
                            continue;
                        }
                        export.authentications.Add(originalauth);
                        // Saving after each event, which also inserts the export row on the first
                        // success, keeps the record of sent events if a later post fails.
                        await ctx.SaveChangesAsync();
                    }
                }
                // Raised only after every event has been tried, so one failure does not stop the
                // others.
                if(exceptions.Any())
                    throw new AggregateException(exceptions);
                return export;
            }
        }
    }
}
