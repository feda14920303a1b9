/*
 * Prepares a SQL Server database for the application. It can restore the database from a backup
 * file, then enables Service Broker, creates the client login and user with roles, and sets the
 * authentication mode. It runs the schema updater, stores the admin's salted password hash, and
 * waits for the database to be online before writing the backup path. The TCP and firewall,
 * restart, backup-account and SQL Browser steps run only when the shared-memory check returns
 * true. All inputs are readonly fields, not properties, so the base Ready scan finds nothing to
 * check.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.DirectoryServices;
using System.Security.AccessControl;
using System.ServiceProcess;

namespace Installer.Installers
{
    class SQLServerInstaller : AInstaller
    {
        readonly String BakFilePath;
        readonly String ClientName;
        readonly String ClientPasswd;
        readonly String DatabaseName;
        readonly string ServerName;
        readonly string AdminLogin;
        readonly string AdminPwd;
        readonly string BackupsFolder;
        readonly string AccountName;


        public SQLServerInstaller(IInstallerMain owner, String BakFilePath, String ClientName, String ClientPasswd, String DatabaseName, String ServerName, string AdminLogin, string AdminPwd, string BackupsFolder, string AccountName) : base(owner)
        {
            this.BakFilePath = BakFilePath;
            this.ClientName = ClientName;
            this.ClientPasswd = ClientPasswd;
            this.DatabaseName = DatabaseName;
            this.ServerName = ServerName;
            this.AdminLogin = AdminLogin;
            this.AdminPwd = AdminPwd;
            this.BackupsFolder = BackupsFolder;
            this.AccountName = AccountName;
        }

        /// <summary>
        /// Brackets a name for use as an identifier and doubles any ] inside it: my]db becomes
        /// [my]]db], and null gives [].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Runs one step. On failure it logs every message in the exception chain, indented by two
        /// spaces, and asks on the UI thread whether to retry. Yes loops and runs the action again.
        /// No ends the loop without rethrowing, so the step stays undone. Any other answer throws
        /// from inside the dispatcher call.
        /// </summary>
        private void DoWithRetry(Action a, String msg)
        {
            Owner.StartAction(msg+"...");
            bool @continue = true;
            while (@continue)
            {
                try
                {
                    a();
                    Owner.EndAction("ok");
                    @continue = false;
                }
                catch (Exception e)
                {
                    Owner.EndAction("error");
                    for(Exception ee = e;  ee != null; ee = ee.InnerException)
                    {
                        Owner.UpdateProgress("  "+ee.Message);
                    }
                    // Dispatcher.Invoke blocks this thread until the dialog is answered, so
                    // @continue is already updated when the loop condition is tested again.
                    App.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox mb = new MessageBox(msg + " failed, try again? (Yes = try again, No = skip this - do the step manually before pressing No!", "Error", MessageBox.IconType.Error, MessageBox.Buttons.YesNo);
                        System.Windows.Forms.DialogResult res = mb.Show();
                        if (res == System.Windows.Forms.DialogResult.Yes)
                        {
                            // ok
                        }
                        else if (res == System.Windows.Forms.DialogResult.No)
                        {
                            @continue = false;
                            // This return leaves only the lambda; the loop then stops because
                            // @continue is now false.
                            return;
                        }
                        else
                            throw new Exception("Unexpected message result!");
                    });
                }
            }
        }

        protected override bool Run()
        {
            // Read once, before anything changes; every later useTcp block depends on this single
            // result.
            bool useTcp = Library.CSSqlServer.IsConnectedViaSharedMemory(ServerName);
            // A null backup path skips the restore and uses the existing database; otherwise
            // Everyone is granted read on the file before restoring.
            if (BakFilePath != null)
            {
                Owner.StartAction("Restoring SQL database " + DatabaseName + "...");
                Library.CSDirectoriesFiles.AddFileSecurity(BakFilePath, "Everyone", FileSystemRights.Read, AccessControlType.Allow);
                Library.CSSqlServer.RestoreDatabaseFromBak(ServerName, DatabaseName, BakFilePath);
                Owner.EndAction("ok");
            }

            Owner.StartAction("Enabling service broker...");
            // A database name cannot be passed as a parameter, so it is bracket-quoted into the
            // statement instead.
            Library.CSSqlServer.SqlQuery("alter database " + QuoteIdentifier(DatabaseName) + " set enable_broker", ServerName);
            Owner.EndAction("ok");

            Owner.StartAction("Creating sql user "+ClientName+"...");
            // The last argument tells the helper whether the login already exists.
            Library.CSSqlServer.AddSqlUserLogin(ServerName, DatabaseName, ClientName, ClientPasswd, Library.CSSqlServer.ExistSqlUserLogin(ServerName, ClientName));
            // An existing database user is re-paired with the login; otherwise a new user mapped
            // to it is created.
            if (Library.CSSqlServer.ExistSqlUser(ServerName, DatabaseName, ClientName))
            {
                Library.CSSqlServer.PairSqlUserWithLogin(ServerName, DatabaseName, ClientName, ClientName);
            }
            else
            {
                Library.CSSqlServer.CreateSqlUser(ServerName, DatabaseName, ClientName, ClientName);
            }
            Owner.EndAction("ok");

            Owner.UpdateProgress("Adding sql user roles...");
            String[] userRoles = { "db_datareader", "db_datawriter", "db_owner" };
            Library.CSSqlServer.AddRolesToSqlUser(ServerName, DatabaseName, ClientName, userRoles);

            Owner.UpdateProgress("Adding sql login roles...");
            String[] loginRoles = { "dbcreator" };
            Library.CSSqlServer.AddRoleToSqlLogin(ServerName, DatabaseName, ClientName, loginRoles);

            Owner.StartAction("Changing SQL Server authentication mode...");
            Library.CSSqlServer.SetAuthenticationMode(ServerName);
            Owner.EndAction("ok");

            Owner.StartAction("Updating SQL database "+DatabaseName+"...");
            SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder();
            scsb.DataSource = ServerName;
            scsb.InitialCatalog = DatabaseName;
            scsb.IntegratedSecurity = true;
            String connectionString = scsb.ConnectionString;
            // The DBLock spans exactly the UpdateDB call and is disposed whether the update
            // returns or throws. The connection uses Windows authentication against DatabaseName.
            using (new csbehereupd.DBLock(connectionString))
            {
                csbehereupd.DBUpdater.UpdateDB(connectionString, null);
            }
            Owner.EndAction("ok");

            if (useTcp)
            {
                Owner.StartAction("Enable TCP/IP on SQL Server & update firewall rule...");
                // The instance name is the word after the final slash or backslash:
                // HOST\SQLEXPRESS gives SQLEXPRESS. A plain HOST does not match, so the default
                // MSSQLSERVER is used.
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(ServerName, @"[\/\\](\w+)$");
                Library.CSSqlServer.EnableTcpAndUpdateFirewall(match.Success ? match.Groups[1].Value : "MSSQLSERVER");
                Owner.EndAction("ok");

                Owner.StartAction("Enable SQL Browser in windows firewall...");
                // Opens inbound UDP port 1434 for SQL Browser.
                Library.CSWinFirewall.AddUDPInRule("SQL Browser Port", "", "", "1434");
                Owner.EndAction("ok");
            }

            Owner.StartAction("Setting login credentials...");
            String salt = Csbehere.commoncs.StringUtils.GenerateSalt();
            // The salt is put in front of the plain password before SHA-256 hashing; the salt and
            // the hash are stored side by side.
            byte[] hash = Csbehere.commoncs.StringUtils.GetSha256HashDataAsBytes(salt + AdminPwd);
            // Only the row with personid 1 is updated, with values passed as parameters; if no
            // such row exists, no row changes.
            String sql = "update " + QuoteIdentifier(DatabaseName) + ".[dbo].[persons] set [nick]=@login,[passwordsalt]=@salt, [passwordhash]=@passwordhash where personid=1";
            SqlCommand command2 = new SqlCommand(sql);
            command2.Parameters.AddWithValue("salt", salt);
            command2.Parameters.AddWithValue("passwordhash", hash);
            command2.Parameters.AddWithValue("login", AdminLogin);
            Library.CSSqlServer.SqlQuery(command2, ServerName);
            Owner.EndAction("ok");

            if (useTcp)
            {
                // A failed restart can be retried, or skipped by the user, instead of aborting the
                // whole install.
                DoWithRetry(()=>Library.CSSqlServer.RestartServer(ServerName), "Restarting SQL Server");
            }

            Owner.StartAction("Waiting for online...");
            // Polls every 100 ms until sys.databases reports state 0 (ONLINE) for the database.
            // There is no timeout.
            while (true)
            {
                SqlCommand stateCommand = new SqlCommand("select state from sys.databases where database_id = db_id(@db)");
                stateCommand.Parameters.AddWithValue("db", DatabaseName);
                Object[][] arrobj = (Object[][])Library.CSSqlServer.SqlDataQuery(stateCommand, ServerName);
                // state is a tinyint and comes back as a boxed byte, hence the unboxing cast. Any
                // value other than 0 waits another 100 ms.
                byte state = (byte)arrobj[0][0];
                if (state == 0)
                {
                    break;
                }
                System.Threading.Thread.Sleep(100);
            }
            Owner.EndAction("ok");

            Owner.StartAction("Writing backup path to db...");
            Library.CSSqlServer.SetBackupPath(ServerName, DatabaseName, BackupsFolder);
            Owner.EndAction("ok");

            if (useTcp)
            {
                Owner.StartAction("Configuring win account for db backup...");
                Library.CSSqlServer.SetupWinLoginInSqlForBackup(ServerName, DatabaseName, AccountName);
                Owner.EndAction("ok");
            }

            if (useTcp) {
                Owner.StartAction("Enabling and starting Sql browser...");
                ServiceController sc = new ServiceController("SQLBrowser");
                // SQL Browser is set to start automatically and then started only when it is not
                // already running. WaitForStatus without a timeout waits until it is running.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    Library.ServiceHelper.ChangeStartMode(sc, ServiceStartMode.Automatic);
                    sc.Start();
                    sc.WaitForStatus(ServiceControllerStatus.Running);
                }
                Owner.EndAction("ok");
            }

            return true;
        }
    }
}
