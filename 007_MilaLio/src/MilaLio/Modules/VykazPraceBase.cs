/*
 * Builds and mails the monthly work report of a person's duty with the local report engine of
 * Reporting Services. CreateReport loads the embedded report definition. SetupReportFor computes
 * the duty's presence for the month from DisplayDate and fills the report's data set and
 * parameters. SendMassEmail repeats both steps for each given duty, renders the report to PDF and
 * mails it. The data set rows are vykazitem objects holding preformatted strings, and the data set
 * and parameter names must match those in the definition.
 */
using CSBeHereEFModel;
using Csbehere.Properties;
using Csbehere.Utils;
using Lantavex.Base;
using Microsoft.Reporting.WinForms;
using MilaLio.Utils.Converters;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace MilaLio.Modules
{
    /// <summary>
    /// One report row; every field is text, formatted before it reaches the report.
    /// </summary>
    public class vykazitem
    {
        public string personname { get; set; }
        public string day { get; set; }
        public string from { get; set; }
        public string to { get; set; }
        public string activityname { get; set; }
        public string hours { get; set; }
    }

    /// <summary>
    /// The work report (výkaz práce) of a duty for the month from DisplayDate: each counted
    /// presence with its day, times, activity and length, and the month's time per activity.
    /// </summary>
    public abstract class VykazPraceBase
    {
        protected int? PersonId { get; }
        protected string TeamLabel { get; }

        /// <summary>
        /// The first day of the reported month.
        /// </summary>
        public DateTime DisplayDate { get; set; } = DateTime.Today.StartOfMonth();

        /// <summary>
        /// teamLabel is put in front of the team name in the Tym parameter.
        /// </summary>
        protected VykazPraceBase(int? personId, string teamLabel)
        {
            PersonId = personId;
            TeamLabel = teamLabel;
        }

        protected abstract bool SelectPersonDuties(CsbehereDbContext ctx, out IEnumerable<personduty> personduties);

        public LocalReport CreateReport()
        {
            var report = new LocalReport { DisplayName = Labels.VykazPrace };
            report.LoadReportDefinition(new MemoryStream(Resources.Reports.VykazPrace));
            return report;
        }

        /// <summary>
        /// Gives the report the duty's month; presences are those of them still to be authorized.
        /// </summary>
        public void SetupReportFor(LocalReport report, int persondutyid, out IEnumerable<onepresence> presences)
        {
            using (var ctx = new CsbehereDbContext())
            {
                // Single throws when no duty has the id. The person and the team are included
                // because their names fill the parameters.
                var duty = ctx.personduties.Include(pd => pd.person.team).Single(pd => pd.persondutyid == persondutyid);
                // Covers one month from DisplayDate for the duty's person only. The combined
                // result is then narrowed to this duty, because the person may hold other duties.
                var pc = new PresenceComputer(ctx, DisplayDate, DisplayDate.AddMonths(1), new[] { duty.personid });
                var dutypresence = Utils.PresenceUtils.computecombinedpresence(pc).Where(c => c.persondutyid == persondutyid).SelectMany(c => c.presence).ToList();
                // Only the rows still lacking authorization go out, while the report itself shows
                // every presence of the duty.
                presences = dutypresence.Where(p => p.authorizationmissing()).ToList();

                // Clearing first lets the same report be set up again without keeping the old
                // rows.
                report.DataSources.Clear();
                // DataSet1 must be the data set name in the definition. Days print as
                // day.month.year with the short weekday, and times print in 24-hour form, both in
                // the current culture.
                report.DataSources.Add(new ReportDataSource("DataSet1", dutypresence.Select(p => new vykazitem
                {
                    personname = duty.person.lastnamefirstname,
                    day = string.Format("{0:d.M.yyyy ddd}", p.from),
                    from = string.Format("{0:H:mm}", p.from),
                    to = string.Format("{0:H:mm}", p.to),
                    activityname = p.activity?.name,
                    hours = TimeSpanHMSConverterLib.ToString(p.getlength(DisplayDate))
                }).ToList()));
                // Celkem joins one entry per activity name. Presence without an activity groups
                // under a null key, so its entry starts with a space, which Trim removes.
                report.SetParameters(new[]
                {
                    new ReportParameter("VykazPrace", Labels.VykazPrace),
                    new ReportParameter("Osoba", duty.person.lastnamefirstname),
                    new ReportParameter("Tym", TeamLabel + " " + duty.person.team.name),
                    new ReportParameter("Uvazek", duty.name),
                    new ReportParameter("Obdobi", string.Format(Labels.Obdobi_0, DisplayDate)),
                    new ReportParameter("Celkem", string.Join(", ", dutypresence.GroupBy(p => p.activity?.name)
                        .Select(g => (g.Key + " " + TimeSpanHMSConverterLib.ToString(g.Sum(p => p.getlength(DisplayDate)))).Trim())))
                });
            }
        }

        /// <summary>
        /// Mails each duty's report as PDF to the mail addresses of its person.
        /// </summary>
        public void SendMassEmail(CsbehereDbContext ctx, List<personduty> personduties)
        {
            // Single throws unless exactly one SMTP settings row exists, and it does so before any
            // mail is sent.
            var smtp = ctx.smtpsettings.Single();
            foreach (var duty in personduties)
            {
                // Each duty gets a fresh report, rendered once to PDF bytes that all of its
                // recipients share.
                var report = CreateReport();
                SetupReportFor(report, duty.persondutyid, out _);
                var pdf = report.Render("PDF", null);
                // One message goes to each non-empty address. A failing send throws and stops the
                // remaining mails.
                foreach (var mail in duty.person.personmails.Where(m => !string.IsNullOrEmpty(m.mail)))
                {
                    using (var client = smtp.CreateClient())
                    using (var message = smtp.GetMessage(mail.mail))
                    {
                        // The subject and the body carry the same text.
                        message.Subject = message.Body = string.Format("{0} {1} - {2}", Labels.VykazPrace, duty.person.firstnamelastname, string.Format(Labels.Obdobi_0, DisplayDate));
                        // Each attachment gets its own stream over the shared bytes. The duty id
                        // in the file name keeps apart two duties with the same name.
                        message.Attachments.Add(new Attachment(new MemoryStream(pdf), $"Vykaz_{duty.person.lastnamefirstname}_{duty.name}_{duty.persondutyid}.pdf", "application/pdf"));
                        client.Send(message);
                    }
                }
            }
        }
    }
}
