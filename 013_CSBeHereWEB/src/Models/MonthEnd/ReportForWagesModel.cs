/*
 * Builds the wages basis report as a PDF and checks beforehand whether it has data. The
 * constructors store the logged-in user id and a month filter, then copy the filter date into
 * DisplayDate. GenerateReport takes the user's saved people list (or every person when none is
 * saved) and keeps only the checked ids that pass the employment and presence filters. It then
 * sums them with the base PrepareSums and renders the embedded report definition. CheckReport sums
 * the checked ids without those extra filters and returns a download url, a message, and a query
 * for unauthorized presences.
 */
using System;
using System.Linq;
using System.Web;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions.CsAuthentication;
using CSBeHereWEB.Models.Shared;
using MilaLio;
using MilaLio.Modules;
using MilaLio.Utils;
using CSBeHereEFPlus;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class ReportForWagesModel : ReportForWagesBase
    {
        PersonGroupByTreeModel FilterModel { get; }

        int? LoggedPersonId { get; }

        public ReportForWagesModel(HttpSessionStateBase session, bool get = true)
        {
            LoggedPersonId = session.UserID();
            FilterModel = new PersonGroupByTreeModel(session, FilterDateType.Month);
            FilterModel.EmployedAndPresentOptions = true;
            if (get)
            {
                FilterModel.Get();
            }
            DisplayDate = FilterModel.Date;
        }

        public ReportForWagesModel(HttpSessionStateBase session, string selectDate, int treeVariant, bool? onlyEmployed, bool? onlyPresnet, params int[] persons) : this(session, false)
        {
            FilterModel.Set(selectDate, treeVariant, onlyEmployed, onlyPresnet, null, null, persons);
            DisplayDate = FilterModel.Date;
        }

        public byte[] GenerateReport()
        {
            int[] persons;
            using (var db = new CsbehereDbContext())
            {
                var personPreferencesFuture = db.PersonSettingsPersonList(LoggedPersonId, "PodkladyKeMzdamPeople").Future_Null();
                // When the saved "PodkladyKeMzdamPeople" list yields null, every person in the
                // database is a candidate.
                var people = personPreferencesFuture.Value() ?? db.persons;
                // The ids are materialised into a list so the following Contains calls run against
                // an in-memory list.
                var all = people.Select(x => x.personid).ToList();
                persons = db.personstates.Where(x => all.Contains(x.personid)).Where(x => FilterModel.CheckBoxTree.Checked.Contains(x.personid))
                    .FilterEmployed(FilterModel.Settings.WebOnlyWithDuty).FilterPresent(FilterModel.Settings.WebOnlyPresnet).Select(x => x.personid).ToArray();
            }
            // A WinForms LocalReport renders the report locally from the definition bytes embedded
            // in resources.
            var reportViewer = new Microsoft.Reporting.WinForms.ReportViewer();
            reportViewer.LocalReport.LoadReportDefinition(
             new System.IO.MemoryStream(MilaLio.Resources.Reports.PodkladyKeMzdam));


            // Only the list and the calculator from PrepareSums are used here.
            var (list, calculator, _) = PrepareSums(persons);
            var reportdata = Reportdata(calculator, list);


            GenerateReport(reportViewer, reportdata);
            // The device info tells the PDF renderer not to embed fonts.
            byte[] bytes = reportViewer.LocalReport.Render("PDF", "<DeviceInfo>" +
                        "<EmbedFonts>None</EmbedFonts>" +
                "</DeviceInfo>");
            return bytes;
        }

        /// <summary>
        /// Returns a url, a message and an unauthorized-presence query. The url is null when there
        /// is no data, and the message is null when nothing needs reporting.
        /// </summary>
        public (string url, string, string) CheckReport()
        {
            var sums = PrepareSums(FilterModel.CheckBoxTree.Checked.ToArray());
            var list = sums.Item1;
            // The current tick count makes each returned url distinct.
            var url = list.Any() ? $"?key={DateTime.Now.Ticks}" : null;
            var people = list.Where(p => p.Unauthorized.Any()).ToList();
            if (people.Any())
            {
                var unauthorizedUrlQuery = $"?date={DisplayDate.ToString("yyyy-MM")}&" + String.Join("&", people.Select(p => $"pid={p.Person.personid}")) + $"&back={WebConst.MonthEnd.ReportForWages}";
                // The message lists the names of the affected people, separated by ", ".
                return (url, Sentences.SomeUsersHaveAnauthorizedPresences + ": " + String.Join(", ", people.Select(p => p.Person.firstnamelastname)), unauthorizedUrlQuery);
            }

            // The no-data message is returned only when PrepareSums found nothing.
            return (url, list.Any() ? null : generally.NoData, null);
        }

        /// <summary>
        /// Property change notifications raised by the base class are ignored.
        /// </summary>
        protected override void RaisePropertyChanged(string name = null)
        {

        }

    }
}
