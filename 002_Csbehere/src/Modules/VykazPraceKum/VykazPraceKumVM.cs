using Csbehere.Dialogs;
using Csbehere.Properties;
using CSBeHereEFModel;
using Lantavex.UI.Generic;
using Microsoft.Reporting.WinForms;
using MilaLio.Modules;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Csbehere.Modules.VykazPraceKum
{
    /// <summary>
    /// The cumulative work report: the month's rows of every chosen duty (as VykazPraceBase sets
    /// them up for one duty) in one report.
    /// </summary>
    public sealed class VykazPraceKumVM : VykazPraceBase
    {
        public VykazPraceKumVM() : base(App.LoggedPersonId, (string)Application.Current.FindResource("Label_team")) { }

        protected override bool SelectPersonDuties(CsbehereDbContext ctx, out IEnumerable<personduty> personduties) =>
            SelectPersonsAndTestPresence.SelectPersonDuties(ctx, DisplayDate, DisplayDate.AddMonths(1), out personduties);

        public ICommand Zobrazit => new RelayCommand<ReportViewer>(ShowReport);

        private void ShowReport(ReportViewer rv)
        {
            List<int> dutyids;
            using (var ctx = new CsbehereDbContext())
            {
                if (!SelectPersonDuties(ctx, out var personduties))
                    return;
                dutyids = personduties.Select(pd => pd.persondutyid).ToList();
            }
            var rows = new List<vykazitem>();
            foreach (var dutyid in dutyids)
            {
                var one = CreateReport();
                SetupReportFor(one, dutyid, out _);
                rows.AddRange((IEnumerable<vykazitem>)one.DataSources.Single().Value);
            }
            rv.LocalReport.DataSources.Clear();
            rv.LocalReport.DataSources.Add(new ReportDataSource("DataSet1", rows));
            rv.LocalReport.SetParameters(new[]
            {
                new ReportParameter("VykazPrace", Labels.VykazPraceKumulativni),
                new ReportParameter("Obdobi", string.Format(Labels.Obdobi_0, DisplayDate))
            });
            rv.RefreshReport();
        }
    }
}
