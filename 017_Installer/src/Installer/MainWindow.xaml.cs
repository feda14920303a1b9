/*
 * Collects installation settings through a tabbed wizard and runs the resulting install steps one
 * after another. The constructor binds three view models to their pages and fills default paths
 * and the report list from the installer's own folder, and Turn moves between the pages that are
 * shown. Install_Click checks the account, locks the buttons and builds every installer object
 * from the fields on the UI thread through Steps, then hands only those values to Run on a worker
 * thread. Run and the installers report back through UpdateProgress, StartAction and EndAction,
 * which move the log text onto the UI thread through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Installer.Installers;
using Installer.LicensingService;
using Installer.Resources;
using Installer.ViewModel;
using Library;
using ReportService2010;

namespace Installer
{
    /// <summary>
    /// The wizard: its pages collect the parameters (the view models' and the fields'), and Install
    /// runs the steps in order on a worker thread, logging each action.
    /// </summary>
    public partial class MainWindow : Window, IInstallerMain
    {
        /// <summary>
        /// The folder of the running installer; the srv, client and reports source folders and the
        /// default database backup are all resolved beside it.
        /// </summary>
        static readonly string InstallerDir = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Each view model backs one wizard page through its DataContext, and Install_Click and
        /// Steps read them again when installation starts.
        /// </summary>
        readonly WinAccountVM _account = new WinAccountVM();
        readonly WebAppVM _web = new WebAppVM();
        readonly ReportsVM _reports = new ReportsVM();

        public MainWindow()
        {
            InitializeComponent();
            accountPage.DataContext = _account;
            webPage.DataContext = _web;
            reportsPage.DataContext = _reports;
            string bak = Path.Combine(InstallerDir, "csbehere.bak");
            // The backup box is prefilled only when the file is really there; an empty box is
            // later passed on as null by Steps.
            txtBak.Text = File.Exists(bak) ? bak : "";
            txtBackups.Text = Path.Combine(Constants.AppLocalPath, "backups");
            txtServiceDir.Text = Path.Combine(Constants.AppLocalPath, "srv");
            txtClientDir.Text = Path.Combine(Constants.AppLocalPath, "client");
            // A chained assignment: both the certificate name and the server the client connects
            // to default to this machine's name.
            txtCertName.Text = txtClientServer.Text = Environment.MachineName;
            string reportsDir = Path.Combine(InstallerDir, "reports");
            // Without a reports folder the list stays empty; otherwise each .rdl file is listed
            // and checked by default.
            if (Directory.Exists(reportsDir))
                foreach (var file in Directory.GetFiles(reportsDir, "*.rdl"))
                    reportList.Items.Add(new CheckedItem(new ReportItem(file), true));
        }

        void Password_Changed(object sender, RoutedEventArgs e)
        {
            // Both password boxes share this handler, so the sender decides which of the two view
            // model fields is updated.
            if (sender == pwd1)
                _account.Password1 = pwd1.SecurePassword;
            else
                _account.Password2 = pwd2.SecurePassword;
        }

        void Back_Click(object sender, RoutedEventArgs e) => Turn(-1);

        void Next_Click(object sender, RoutedEventArgs e) => Turn(1);

        /// <summary>
        /// To the next or previous page that is shown.
        /// </summary>
        void Turn(int step)
        {
            // Keeps stepping in the same direction past hidden tabs, e.g. from index 1 with step
            // +1 and tab 2 collapsed it lands on 3.
            int i = pages.SelectedIndex + step;
            while (i >= 0 && i < pages.Items.Count && ((TabItem)pages.Items[i]).Visibility != Visibility.Visible)
                i += step;
            // When no shown page exists in that direction, the index runs off the end and the
            // selection is left unchanged.
            if (i >= 0 && i < pages.Items.Count)
                pages.SelectedIndex = i;
        }

        async void Install_Click(object sender, RoutedEventArgs e)
        {
            // An invalid account stops the install before anything runs and sends the user back to
            // the account page.
            if (_account.Error != null)
            {
                System.Windows.MessageBox.Show(this, _account.Error, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                pages.SelectedItem = accountPage;
                return;
            }
            // Navigation and the install button are switched off so the settings can't change and
            // the install can't be started a second time while it runs.
            installButton.IsEnabled = backButton.IsEnabled = nextButton.IsEnabled = false;
            pages.SelectedItem = installPage;
            // The account values are read here on the UI thread, so the worker only captures plain
            // strings and the prepared steps.
            string accountName = _account.AdminAccountName, password = _account.Password, group = _account.SelectedUserGroup;
            var steps = Steps();
            // Awaiting keeps the window responsive; Run catches its own exceptions and logs them
            // instead of letting them reach this async void handler.
            await Task.Run(() => Run(accountName, password, group, steps));
        }

        List<AInstaller> Steps()
        {
            // Fields are copied into locals so the lambdas and installers below hold fixed values
            // rather than reading controls from the worker thread.
            string account = _account.AdminAccountFullName, password = _account.Password;
            string sqlServer = txtSqlServer.Text, database = txtDatabase.Text, sqlUser = txtSqlUser.Text, sqlPassword = pwdSql.Password;
            // The service installer gets RequestLicence as a callback, and the closure carries
            // this install's SQL server and database.
            var service = new CSServiceInstaller(this, () => RequestLicence(sqlServer, database))
            {
                AcountName = account,
                AcountPassword = password,
                CertificateName = txtCertName.Text,
                ClientFilePath = txtClientDir.Text,
                Database = database,
                DisplayName = txtServiceDisplayName.Text,
                DestinationDir = txtServiceDir.Text,
                SourceDir = Path.Combine(InstallerDir, "srv"),
                ServiceName = txtServiceName.Text,
                SQLServer = sqlServer,
                SQLUser = sqlUser,
                SQLPasswd = sqlPassword
            };
            // The order is fixed: database, then certificate, then service, then optional web and
            // reports, and the client is always last.
            var steps = new List<AInstaller>
            {
                new SQLServerInstaller(this, txtBak.Text == "" ? null : txtBak.Text, sqlUser, sqlPassword, database, sqlServer, txtAdminLogin.Text, pwdAdmin.Password, txtBackups.Text, account),
                new CertificateInstaller(this) { AccountName = account, AppId = Guid.NewGuid().ToString("B"), CertName = txtCertName.Text, IpPort = "0.0.0.0:43533" },
                service
            };
            // The IIS step takes the service's executable path from the service installer object,
            // which is why that object is created before the list.
            if (_web.Install)
                steps.Add(new IISInstaller(this)
                {
                    PhysicalAppPath = _web.PhysicalPath,
                    ServiceExePath = service.ServiceFilePath,
                    DatabaseName = database,
                    PoolName = _web.AppPool,
                    ReportServerUrl = _reports.ServerURL,
                    ServerName = sqlServer,
                    UserName = sqlUser,
                    UserPasswd = sqlPassword,
                    VirtualAppPath = _web.VirtualAppPath
                });
            // The reports step is added only when the reports page asks for it, and SetIIS follows
            // the web page's choice.
            if (_reports.Install)
                steps.Add(new ReportServerInstaller(this)
                {
                    DataSourceDefinition = new DataSourceDefinition
                    {
                        Extension = "SQL",
                        ConnectString = new SqlConnectionStringBuilder { DataSource = sqlServer, InitialCatalog = database }.ConnectionString,
                        CredentialRetrieval = CredentialRetrievalEnum.Store,
                        UserName = sqlUser,
                        Password = sqlPassword
                    },
                    Reports = reportList.Items,
                    IISAppPoolName = _web.AppPool,
                    SetIIS = _web.Install,
                    AdminName = _account.AdminAccountName,
                    DataSourceName = "CSBeHere",
                    DataSourcesPath = _reports.DataSourcesPath,
                    ReportServerUrl = _reports.ServerURL,
                    ReportsPath = "/CSBeHere",
                    SharedDataSource = _reports.DataSourcesPath + "/CSBeHere"
                });
            steps.Add(new ClientInstaller(this)
            {
                DestinationDir = txtClientDir.Text,
                SourceDir = Path.Combine(InstallerDir, "client"),
                Server = txtClientServer.Text,
                CertificateName = txtCertName.Text,
                StartShortcut = chkStart.IsChecked == true,
                DesktopShortcut = chkDesktop.IsChecked == true,
                WebDesktopShortcut = _web.CreateShortcut,
                IISVirtualPath = _web.VirtualAppPath
            });
            return steps;
        }

        /// <summary>
        /// Creates the service's account when it is missing, then runs the steps until one fails.
        /// </summary>
        void Run(string accountName, string password, string group, List<AInstaller> steps)
        {
            try
            {
                // The account is created only when missing; an existing account keeps its password
                // and group membership.
                if (!CSWinAccounts.ExistsUser(accountName))
                {
                    StartAction($"Creating account {accountName} in {group}...");
                    CSWinAccounts.CreateUser(accountName, password, group);
                    EndAction("ok");
                }
                for (int i = 0; i < steps.Count; i++)
                {
                    UpdateProgress("== " + steps[i].GetType().Name);
                    // The first step that returns false ends the run, and the steps after it are
                    // not started.
                    if (!steps[i].Install())
                    {
                        UpdateProgress(steps[i].GetType().Name + " failed, installation stopped");
                        return;
                    }
                    // The index is copied so the lambda sees a fixed count, e.g. with 5 steps the
                    // bar shows 40 after the second step.
                    int done = i + 1;
                    // Invoke blocks the worker until the progress bar, a UI control, has been
                    // updated on the UI thread.
                    Dispatcher.Invoke(() => progress.Value = 100.0 * done / steps.Count);
                }
                UpdateProgress("Installation finished");
            }
            catch (Exception e)
            {
                // Walks the chain of inner exceptions so that every nested message gets its own
                // log line.
                for (var x = e; x != null; x = x.InnerException)
                    UpdateProgress("error: " + x.Message);
                UpdateProgress("Installation stopped");
            }
        }

        /// <summary>
        /// Asks the licensing server (app.config) for a licence of the template for this database
        /// on this machine, named as the service will name them.
        /// </summary>
        static async Task RequestLicence(string sqlServer, string database)
        {
            // The instance name comes from the first column of the first row of "select
            // @@servername" on the chosen server.
            var info = new ClientInfoDTO
            {
                DatabaseName = database,
                InstanceName = ((object[][])CSSqlServer.SqlDataQuery("select @@servername", sqlServer))[0][0].ToString(),
                HWID = brironex.Licensing.Licence.HardwareID()
            };
            var client = new LicensingClient();
            try
            {
                // Close is called only after success; on failure the client is aborted instead,
                // because closing a faulted WCF client throws, and the error is rethrown to the
                // caller.
                await client.CreateLicenceForAsync(CSServiceInstaller.licensetemplateid, info);
                client.Close();
            }
            catch
            {
                client.Abort();
                throw;
            }
        }

        /// <summary>
        /// UpdateProgress writes a whole line, while StartAction leaves the line open for
        /// EndAction, which produces lines like "Creating account ... ok".
        /// </summary>
        public void UpdateProgress(string log) => Dispatcher.Invoke(() => AppendLog(log + "\n"));

        public void StartAction(string log) => Dispatcher.Invoke(() => AppendLog(log));

        public void EndAction(string result) => Dispatcher.Invoke(() => AppendLog(" " + result + "\n"));

        /// <summary>
        /// Every append scrolls the log box so the newest text stays in view.
        /// </summary>
        void AppendLog(string text)
        {
            log.AppendText(text);
            log.ScrollToEnd();
        }
    }
}
