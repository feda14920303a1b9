/*
 * Returns authentications that are not yet exported and belong to a person, optionally limited to
 * a time window, and marks chosen ones as exported. QueryAuthentications filters authentications,
 * joins them to persons who have a main identifier in the given set, names each device from its
 * controller and builds AuthDTO rows. MarkAuthenticationsAsExported records one export entry and
 * links the listed authentications to it, so they drop out of later queries.
 */
using CSBeHereEFModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Z.EntityFramework.Plus;

namespace ImportExportLib
{
    public static class PresenceExport
    {
        public static IEnumerable<IAuthentication> QueryAuthentications(CsbehereDbContext ctx, int persidsetid, DateTime? from, DateTime? to)
        {
            // query torzene
            var q = ctx.effauthentications.Where(au => au.personid != null && au.authenticationexportid == null);

            if (from.HasValue)
            {
                // The window is half-open: from is inclusive and to is exclusive, so from = 1 Jan
                // 00:00 and to = 2 Jan 00:00 covers exactly one day.
                q = q.Where(au => au.requesttime >= from);
            }
            if (to.HasValue)
            {
                q = q.Where(au => au.requesttime < to);
            }

            // join torzene s personami
            var q5 = from a in q join p in ctx.persons.Where(per => per.persids.Any(pid => pid.persidsetid == persidsetid && pid.ismain)) on a.personid equals p.personid select new { a, p };
            var q5list = q5.ToList();

            // join gatewayidweb se jmeny zarizeni
            var gw = ctx.authentdevices.GroupJoin(ctx.controllers, ad => ad.controllerid, c => c.controllerid, (ad, cc) => new { ad, cc })
            .SelectMany(h => h.cc.DefaultIfEmpty(), (h, cn) => new { h.ad.authentdeviceid, name = cn.name ?? "Softwarový přístup" });

            // The key is int? so the nullable authentdeviceid of an authentication can be looked
            // up without conversion.
            var nameDict = gw.ToDictionary(kv => (int?)kv.authentdeviceid, kv => kv.name);

            return q5list.Select(a =>
            {
                // a.a.authentdeviceid je null jen kdyz bylo autentizovano softwarove (tj. neexistuje vstupni/vystupni bod zarizeni)
                // jinak nastavi nazev podle identifikace v db pres join GW
                string gateway = a.a.authentdeviceid.HasValue ? nameDict[a.a.authentdeviceid] : "Softwarový přístup";

                return new AuthDTO
                {
                    AuthenticationID = a.a.authenticationid,
                    GatewayID = gateway,
                    PersonID = a.p.persids.Single(pid => pid.persidsetid == persidsetid && pid.ismain).persid1,
                    Time = a.a.requesttime,
                    IsEntry = a.a.toareaid != null,
                    AuthentDeviceID = a.a.authentdeviceid
                };
            }).ToList();
        }

        /// <summary>
        /// oznaci autentizace jako exportovane
        /// </summary>
        /// <param name="ctx">context pro dotazy</param>
        /// <param name="authids">id exportovanych autentizaci</param>
        /// <param name="personid">osoba, ktera export provedla</param>
        /// <returns>pocet aktualizovanych autentizaci</returns>
        public static int MarkAuthenticationsAsExported(CsbehereDbContext ctx, List<int> authids, int? personid)
        {
            int saveOperationResult;
            var export = new authenticationexport() { exportdate = DateTime.Now, personid = personid };
            ctx.authenticationexports.Add(export);
            using (var t = ctx.BeginTransaction())
            {
                // The export must be saved first so that it has a generated authenticationexportid
                // for the update below.
                ctx.SaveChanges();
                // This bulk update runs directly in the database, not through tracked entities,
                // and returns the number of rows it changed.
                saveOperationResult=ctx.authentications.Where(a => authids.Contains(a.authenticationid)).Update(a => new authentication() { authenticationexportid = export.authenticationexportid });
                t.Commit();
            }
            return saveOperationResult;

        }
        
    }


   
}
