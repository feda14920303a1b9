/*
 * Scheduled export of recent passages. It loads one Bakaláři setting, queries authentications from
 * the last DaysToExport days, uploads them through BakalariContext and returns a status flag with
 * a message.
 */
using MilaLio.Scheduling.Jobs;
using CSBeHereEFModel;
using ImportExportLib;
using ImportExportLib.Bakalari;
using System;
using System.Linq;

namespace QuasaTia
{
    internal class BakalariExportAuthenticationsJobImp : BakalariExportAuthenticationsJob
    {
        public override (bool, string) DoJob(int? bakalarisettingid)
        {
            using (var ctx = new CsbehereDbContext())
            {
                BakalariSetting bakalarictx;
                // With no ID, the table must hold exactly one setting, because Single throws on
                // zero or several.
                if (bakalarisettingid != null)
                    bakalarictx = ctx.BakalariSettings.Single(bs => bs.bakalarisettingid == bakalarisettingid.Value);
                else
                    bakalarictx = ctx.BakalariSettings.Single();

                if (!bakalarictx.ConnectionDataValid())
                    return (false, "Chybí přihlašovací údaje k systému Bakaláři");

                // The window runs from DaysToExport days before now up to now, so 7 gives the last
                // week.
                var authentications = PresenceExport.QueryAuthentications(ctx, bakalarictx.persidsetid, DateTime.Now.AddDays(-bakalarictx.DaysToExport), DateTime.Now);

                if (!authentications.Any())
                    return (true, "Žádné průchody k exportování");

                var directory = new BakalariContext(bakalarictx.APIURL, bakalarictx.APIUser, bakalarictx.APIPassword);
                // Blocks until the upload finishes; a failed post surfaces here as an exception.
                var exppresencesx = directory.PrepareAndUploadPresence(bakalarictx, authentications).Result;

                return (true, string.Format("Exportováno {0} průchodů: {1}", authentications.Count(), exppresencesx));

            }
        }
    }
}
