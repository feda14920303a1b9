/*
 * Downloads two XML feeds, one of dated holiday and free-day entries and one linking entry IDs to
 * districts, and replaces the database's holidays and free-day blocks from them in a single
 * transaction. Plain holiday entries become single dates through the externalholidays staging set.
 * Every other type is mapped to free-block categories, either nationwide by type or per district.
 * Each staging set is cleared, filled, saved, handed to its import routine and cleared again. The
 * two jobs differ only in which feed files they pass.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CSBeHereEFModel;
using Z.EntityFramework.Plus;
using MilaLio.Scheduling;

namespace RalvaRel
{
    public static class MIVEZOHolidayImport
    {
        /// <summary>
        /// The folder of the feed files, from appSetting MIVEZOHolidayUrl.
        /// </summary>
        private static string FeedUrl => ConfigurationManager.AppSettings["MIVEZOHolidayUrl"] ?? "http://www.visplzen.cz/stravne/svatky/";

        public static string ImportCZ()
        {
            return InternalImport(FeedUrl + "Svatky_CZ.xml", FeedUrl + "SvatkyOkresy_CZ.xml");
        }

        public static string ImportSK()
        {
            return InternalImport(FeedUrl + "Svatky_SK.xml", FeedUrl + "SvatkyOkresy_SK.xml");
        }

        private static string InternalImport(string svatkyurl, string svatkyokresyurl)
        {
            XElement svatkyxml = XElement.Load(svatkyurl);
            XElement svatkyokresyxml = XElement.Load(svatkyokresyurl);

            // Each entry must hold exactly one of each element, or Single throws. Only the end
            // date is tested against January 1 of this year, so an entry running from last
            // December into January is kept.
            var svatky = svatkyxml.Elements().Select(s =>
                        new
                        {
                            id = s.Elements("ID").Single().Value,
                            datumod = XmlConvert.ToDateTime(s.Elements("DatumOD").Single().Value, XmlDateTimeSerializationMode.Local),
                            datumdo = XmlConvert.ToDateTime(s.Elements("DatumDO").Single().Value, XmlDateTimeSerializationMode.Local),
                            popis = s.Elements("Popis").Single().Value,
                            typsvatku = s.Elements("TypSvatku").Single().Value
                        })
                        .Where(s => s.datumdo >= new DateTime(DateTime.Today.Year, 1, 1)).ToList();

            // This check runs before any database work, so a feed with an end before its start
            // stops the import and lists every such entry.
            var nonsensesvatky = svatky.Where(s => s.datumod > s.datumdo).ToList();
            if (nonsensesvatky.Any())
            {
                throw new ApplicationException("Import není možný, v datech MIVEZO Plzeň, s.r.o. se vyskytují tyto zvrácené prázdniny, které nelze importovat: " + Environment.NewLine +
                    String.Join(", ", nonsensesvatky.Select(s => $"{s.popis}: {s.datumod:d} - {s.datumdo:d}")));
            }

            var svatkyokresy = svatkyokresyxml.Elements().Select(s =>
                        new
                        {
                            id = s.Elements("ID").Single().Value,
                            okres = s.Elements("Okres").Single().Value
                        }).ToList();

            using (var ctx = new CsbehereDbContext())
            {
                using (var trans = ctx.BeginTransaction())
                {
                    // Clearing first means the staging set holds only this run's rows when the
                    // import routine reads it.
                    ctx.externalholidays.Delete();
                    // Holiday-type entries must last exactly one day. The check runs while
                    // AddRange enumerates, so a multi-day holiday throws before SaveChanges and
                    // Commit is never reached.
                    ctx.externalholidays.AddRange(svatky.Where(s => s.typsvatku == Constants.MIVEZOHolidayHolidayType).Select(s =>
                        {
                            var res = new externalholiday { id = s.id };
                            if (s.datumod != s.datumdo)
                            {
                                throw new InvalidOperationException("Svátek " + s.popis + " netrvá jeden den");
                            }
                            res.dt = s.datumod;
                            res.name = s.popis;
                            return res;
                        }));
                    ctx.SaveChanges();
                    // This is called after SaveChanges, so the staged rows are already written in
                    // the transaction when the routine runs.
                    ctx.importexternalholidays();
                    ctx.externalholidays.Delete();

                    ctx.districts.Load();
                    // Non-holiday entries join nationwide mappings by type, and separately join
                    // the district feed by ID and then district mappings by type plus district
                    // external ID as text. Union compares the rows by value, so an entry in two
                    // districts mapped to the same category yields one block.
                    var importfreedayblocks =
                        svatky.Where(s => s.typsvatku != Constants.MIVEZOHolidayHolidayType)
                        .Join(ctx.freedayimportmappings.ToList(), s => s.typsvatku, fdim => fdim.freedaytype, (s, fdim) => new { id = s.id, freeblockcatid = fdim.freeblockcatid, fromdate = s.datumod, todate = s.datumdo, name = s.popis })
                            .Union(
                        svatky.Where(s => s.typsvatku != Constants.MIVEZOHolidayHolidayType)
                        .Join(svatkyokresy, s => s.id, so => so.id, (s, so) => new { s, so })
                        .Join(ctx.freedayimportmappings_district.ToList(), i => new { fdtype = i.s.typsvatku, okres = i.so.okres }, fdim => new { fdtype = fdim.freedaytype, okres = fdim.district.externalid.ToString() }, (i, fdim) => new { id = i.s.id, freeblockcatid = fdim.freeblockcatid, fromdate = i.s.datumod, todate = i.s.datumdo, name = i.s.popis }));

                    ctx.externalfreedayblocks.Delete();
                    ctx.externalfreedayblocks.AddRange(importfreedayblocks.Select(i => new externalfreedayblock { id = i.id, freeblockcatid = i.freeblockcatid, fromdate = i.fromdate, todate = i.todate, name = i.name }));
                    ctx.SaveChanges();
                    ctx.importexternalfreedayblocks();
                    ctx.externalfreedayblocks.Delete();
                    // Commit comes only after both imports, so holidays and free-day blocks are
                    // stored together or not at all.
                    trans.Commit();
                }
            }

            return "Svátky a prázdniny naimportovány";
        }
    }
    /// <summary>
    /// The job reports success whenever the import returns, because failures surface as exceptions.
    /// </summary>
    public class MIVEZOHolidayImportJob : ATypedBase
    {
        public override (bool, string) DoJob()
        {
            return (true, MIVEZOHolidayImport.ImportCZ());
        }
    }
    public class MIVEZOHolidayImportJobSK : ATypedBase
    {
        public override (bool, string) DoJob()
        {
            return (true, MIVEZOHolidayImport.ImportSK());
        }
    }
}
