/*
 * Sets up a Reporting Services server at ReportServerUrl. It makes sure the data-source and report
 * folders exist and uploads the data source. It then publishes each checked report, points it at
 * SharedDataSource, and grants access policies. The report list is a WPF ItemCollection of
 * CheckedItem entries wrapping ReportItem values. Ready adds checks for the two non-string inputs
 * and relaxes the app-pool name when IIS is not being set.
 */
using ReportService2010;
using System;

namespace Installer.Installers
{
    internal class ReportServerInstaller: AInstaller
    {

        public DataSourceDefinition DataSourceDefinition { get; set; }

        public System.Windows.Controls.ItemCollection Reports { get; set; }

        public string IISAppPoolName { get; set; }

        public bool SetIIS { get; set; }

        public string AdminName { get; set; }

        public string DataSourceName { get; set; }

        public string DataSourcesPath { get; set; }

        public string ReportServerUrl { get; set; }

        public string ReportsPath { get; set; }

        public string SharedDataSource { get; set; }

        public ReportServerInstaller(MainWindow owner) : base(owner)
        {
        }

        protected override bool Run()
        {
            Owner.UpdateProgress("Setting Report service");
            CSReportServer.ReportServer2010 server = new CSReportServer.ReportServer2010(new Uri(ReportServerUrl));

            Owner.StartAction("Uploading data source(s)...");
            if (!server.ExistsFolder(DataSourcesPath))
            {
                // A missing folder is created under its parent: GetFileName supplies the folder's
                // own name and GetDirectoryName its parent path.
                server.CreateFolder(CSReportServer.Utilities.GetFileName(DataSourcesPath), CSReportServer.Utilities.GetDirectoryName(DataSourcesPath), null);
            }
            server.CreateDataSource(DataSourceName, DataSourcesPath, true, DataSourceDefinition);
            Owner.EndAction("ok");

            Owner.StartAction("Uploading report(s)...");
            if (!server.ExistsFolder(ReportsPath))
            {
                server.CreateFolder(CSReportServer.Utilities.GetFileName(ReportsPath), CSReportServer.Utilities.GetDirectoryName(ReportsPath), null);
            }
            // The foreach casts every entry to CheckedItem, so each item in Reports must be one;
            // unchecked entries are skipped.
            foreach (CheckedItem ci in Reports)
            {
                if (ci.IsChecked)
                {
                    ReportItem reportItem = ci.Item as ReportItem;
                    // The report is published under its file name from the directory of its full
                    // path. Its data-source reference is then set at ReportsPath/<name>.
                    server.PublishReport(reportItem.Name, ReportsPath, CSReportServer.Utilities.GetDirectoryName(reportItem.FullName), true);
                    server.UpdateSharedDataSource(ReportsPath + "/"+CSReportServer.Utilities.GetFileName(reportItem.Name), SharedDataSource);
                }
            }
            Owner.EndAction("ok");

            Owner.StartAction("Setting policies...");
            string policyStatus;
            // The admin policy is added only when that account exists, using the machine-qualified
            // name such as HOST\CSBeHereAdmin. A non-null status returned by the server is
            // reported in place of "ok".
            if (Library.CSWinAccounts.ExistsUser(AdminName))
            {
                string completeAdminName = Environment.MachineName + "\\" + AdminName;
                policyStatus = server.AddSystemPolicy(completeAdminName, "System Administrator");
            }
            else
            {
                policyStatus = null;
            }

            // With SetIIS on and an existing pool, the pool identity IIS APPPOOL\<name> gets the
            // Browser role on both the reports and data-source folders.
            if (SetIIS && Library.CSIIS.ExistsAppPool(IISAppPoolName))
            {
                server.AddPolicy("IIS APPPOOL\\" + IISAppPoolName, "Browser", ReportsPath, true);
                server.AddPolicy("IIS APPPOOL\\" + IISAppPoolName, "Browser", DataSourcesPath, true);
            }
            Owner.EndAction(policyStatus ?? "ok");

            return true;
        }

        /// <summary>
        /// When IIS is not being set, an empty pool name is temporarily set to "_" for the base
        /// check, then restored. Returns the name of the first missing property, or null.
        /// </summary>
        protected override string Ready()
        {
            bool restoreAppPool = false;
            string x = "";
            if (!SetIIS && String.IsNullOrEmpty(IISAppPoolName))
            {
                x = IISAppPoolName;
                IISAppPoolName = "_";
                restoreAppPool = true;
            }
            // These two inputs are not strings, so the base property scan would never check them.
            if (DataSourceDefinition == null)
            {
                return nameof(DataSourceDefinition);
            }
            if (Reports == null)
            {
                return nameof(Reports);
            }
            string ready = base.Ready();
            if (restoreAppPool)
            {
                IISAppPoolName = x;
            }
            return ready;
        }

    }
}
