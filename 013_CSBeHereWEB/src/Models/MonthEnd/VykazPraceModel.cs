/*
 * Generates the PDF work reports (výkaz práce) for person duties using a report definition from
 * the base class. ZobrazReport renders one duty. It can stop and list unauthorized presences when
 * asked only to check. MassPDF zips one PDF per duty, and MassPrint merges every duty's pages into
 * a single PDF. MassWorkReport picks the duties for the filtered people in the session month and
 * reports any people with unauthorized presences. DisplayDate must be set before CreateReport and
 * SetupReportFor, which each public method does first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Lantavex.Base;
using Csbehere.Properties;
using Csbehere.Utils;
using CSBeHereEFModel;
using MilaLio;
using MilaLio.Modules;
using MilaLio.Utils;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Models.Shared;
using System.Web.Mvc;
using System.Data.Entity;
using Microsoft.Reporting.WinForms;
using PdfSharp.Pdf;
using System.IO;
using System.Collections;
using System.IO.Compression;

namespace CSBeHereWEB.Models.MonthEnd {
    /// <summary>
    /// Definice reportu <see cref="VykazPraceBase"/>
    /// </summary>
    public class VykazPraceModel: VykazPraceBase {
        public VykazPraceModel(int? personId, string teamLabel)
            : base(personId, teamLabel) {
        }

        /// <summary>
        /// Always reports failure and gives back an empty list.
        /// </summary>
        [Obsolete("Metoda k ničemu")]
        protected override bool SelectPersonDuties(CsbehereDbContext ctx, out IEnumerable<personduty> personduties) {
            personduties = new List<personduty>();
            return false;
        }

        /// <summary>
        /// Returns a tuple of PDF bytes, an error text and a list of unauthorized presence
        /// descriptions. Only one of these carries meaning in any given result.
        /// </summary>
        public (byte[] pdf, string ErrMsg, List<string> UnauthorizedList) ZobrazReport(DateTime date, int? persondutyid, bool generateReport) {
            DisplayDate = date;
            // A missing duty id returns the generic no-data text and nothing else.
            if(!persondutyid.HasValue) {
                return (null, generally.NoData, null);
            }
            var report = CreateReport();
            SetupReportFor(report, persondutyid.Value, out var presences);
            // When only checking, found presences return a warning plus their distinct time
            // descriptions; with none found it returns an all-null tuple. generateReport true
            // always renders, even when unauthorized presences exist.
            if(!generateReport && presences.Any()) {
                return (null, Labels.DataObsahujiNeautorizovanePrezence, presences.Select(p=>p.TimeDescription()).Distinct().ToList());
            } else {
                if(!generateReport) {
                    return (null, null, null);
                }
                // Rendered as PDF, with the device info telling the renderer not to embed fonts.
                return (report.Render(
                    "PDF",
                    @"<DeviceInfo>
                            <EmbedFonts>None</EmbedFonts>
                    </DeviceInfo>"
                    ), null, null);
            }
        }

        public void MassPDF(CsbehereDbContext ctx,MemoryStream outputStream, int[] persondutiesid, DateTime date)
        {
            DisplayDate = date;
            // The archive is opened with leaveOpen true, so disposing it finishes the zip but
            // keeps outputStream usable for the rewind below.
            using (ZipArchive archive = new ZipArchive(outputStream, ZipArchiveMode.Create, true))
            {
                foreach (var id in persondutiesid)
                {
                    // Each duty gets its own entry named by ReportName and its own fresh report
                    // instance.
                    using (Stream successElement = archive.CreateEntry(ReportName(ctx,id)).Open()) {
                        var report = CreateReport();
                        SetupReportFor(report, id, out var presences);
                        var pdfBytes = report.Render(
                            "PDF",
                            @"<DeviceInfo>
                        <EmbedFonts>None</EmbedFonts>
                        </DeviceInfo>"
                        );

                        successElement.Write(pdfBytes, 0, pdfBytes.Length);
                    }
                }
            }
            // Rewound so the caller can read the zip from the start.
            outputStream.Seek(0, SeekOrigin.Begin);
        }

        public void MassPrint(MemoryStream outputStream, int[] persondutiesid, DateTime date) {
            DisplayDate = date;
            var outputDocument = new PdfDocument();
            // A single report instance is reused, with SetupReportFor run again for each duty
            // before rendering.
            var report = CreateReport();
            foreach(var id in persondutiesid) {
                SetupReportFor(report, id, out var presences);

                using(MemoryStream ms = new MemoryStream(report.Render(
                            "PDF",
                            @"<DeviceInfo>
                        <EmbedFonts>None</EmbedFonts>
                    </DeviceInfo>"
                        ))) {
                    // Import mode is what lets pages be copied from this document into
                    // outputDocument.
                    var inputDocument = PdfSharp.Pdf.IO.PdfReader.Open(ms, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import, null);
                    for(int pageIndex = 0; pageIndex < inputDocument.PageCount; pageIndex++) {
                        PdfPage page = inputDocument.Pages[pageIndex];
                        outputDocument.AddPage(page);
                    }
                }
            }
            outputDocument.Save(outputStream);
            outputStream.Seek(0, SeekOrigin.Begin);
        }

        public static (int[], DateTime, string, string, List<string>) MassWorkReport(HttpSessionStateBase session, int treeVariant, bool onlyEmployed, bool onlyPresent, params int[] persons) {
            // The month is read from the session key "USBDA", defaulting to the start of the
            // current month. dateEnd is one month later and is exclusive.
            var date = session.TryGetDate("USBDA", null, DateTime.Now.StartOfMonth());
            var dateEnd = date.AddMonths(1);
            var userid = session.UserID();
            var filterModel = new PersonGroupByTreeModel(session, FilterDateType.None);
            filterModel.EmployedAndPresentOptions = true;
            // The filter is set with the current time because FilterDateType.None ignores the
            // month; the month comes from date above.
            filterModel.Set(DateTime.Now.ToString(), treeVariant, onlyEmployed, onlyPresent, persons: persons);

            using(CsbehereDbContext ctx = new CsbehereDbContext()) {
                var people = ctx.GetVisiblePeople(userid).Where(x => filterModel.CheckBoxTree.Checked.Contains(x.personid));
                people = people.FilterEmployed(filterModel.Settings.WebOnlyWithDuty);
                people = people.FilterPresent(filterModel.Settings.WebOnlyPresnet);

                int[] pids = people
                                .SelectMany(x => x.person.personduties)
                                .Where(pd => pd.fromdate < dateEnd && (!pd.todate.HasValue || pd.todate.Value >= date))
                                .OrderBy(pd => pd.person.lastname).ThenBy(pd => pd.person.firstname)
                                .Select(x => x.persondutyid)
                                .ToArray();


                // With no duties the no-data text is returned, and the remaining items are null.
                if(pids.Length == 0) {
                    return (pids, date, generally.NoData, null, null);
                }

                var pcomp = new PresenceComputer(ctx,
                    date,
                    dateEnd,
                    people.Select(x => x.person.personid).ToArray(),
                    true
                );

                var notAuth = pcomp.GetNotAuthPersons();
                if(notAuth.Any()) {
                    // Builds a query such as "?date=2024-03&pid=4&pid=9&back=..." for the page
                    // that lists unauthorized presences, and also returns the people's names.
                    return (pids, date, Sentences.SomeUsersHaveAnauthorizedPresences, "?date=" + date.ToString("yyyy-MM") + "&" + String.Join("&", notAuth.Select(p => String.Format("pid={0}", p.personid))) + "&back=" + WebConst.MonthEnd.WorkReports, notAuth.Select(p => p.firstnamelastname).ToList());
                }
                else {
                    return (pids, date, null, null, null);
                }
            }
        }

        public static string ReportName(CsbehereDbContext ctx,int persondutyid) {
            // Single throws if the duty id does not exist.
            var pd = ctx.personduties.Single(x=>x.persondutyid == persondutyid);
            return $"Vykaz_{pd.person.lastnamefirstname}_{pd.name}_{pd.persondutyid}.pdf";
        }
    }
}
