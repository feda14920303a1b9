/*
 * Installs or reinstalls a Windows service in one ordered pass through Run, and brackets each step
 * with the owner's StartAction/EndAction calls. It removes a registered service of the same name,
 * copies the files into a new folder with a GUID suffix and links DestinationDir to that folder.
 * It then edits the copied config, grants URL ACLs, the logon right, firewall ports and an event
 * source, and finally installs and starts the service. ModifyConfig runs before AllowPorts because
 * AllowPorts reads the config that ModifyConfig edits. Failures in the license and start steps are
 * only reported; other exceptions propagate out of Run.
 */
using Library;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Installer.Installers
{
    class CSServiceInstaller : AInstaller
    {
        /// <summary>
        /// Set once for each installer object, so every read of RealDestinationDir during one run
        /// names the same folder, and each new installer gets a different one.
        /// </summary>
        private string InstallationName = Guid.NewGuid().ToString();

        public string AcountName { get; set; }
        public string AcountPassword { get; set; }
        public string CertificateName { get; set; }
        public string ClientFilePath { get; set; }

        public const int licensetemplateid = 1;
        public static readonly string licenseurl = "https://licensing.example:43537/LicensingSrv/LicensingService/";

        private readonly Func<Task> LicenseGetter;


        public string Database { get; set; }
        public string DisplayName { get; set; }

        public string DestinationDir { get; set; }

        /// <summary>
        /// Example: DestinationDir "C:\Svc\" gives "C:\Svc_&lt;guid&gt;". Trimming the backslash
        /// makes the suffix part of the folder name rather than a subfolder.
        /// </summary>
        private string RealDestinationDir { get => DestinationDir.TrimEnd('\\') + "_" + InstallationName; }

        /// <summary>
        /// Reads the config in the GUID folder directly, while ServiceFilePath goes through
        /// DestinationDir, which names that folder once the link is made.
        /// </summary>
        public string ConfigFilePath { get => Path.Combine(RealDestinationDir, Installer.Properties.Resources.ServiceFileName + ".config"); }
        public string SourceDir { get; set; }
        public string ServiceFilePath { get => Path.Combine(DestinationDir, Installer.Properties.Resources.ServiceFileName); }
        public string ServiceName { get; set; }
        public string SQLServer { get; set; }
        public string SQLUser { get; set; }
        public string SQLPasswd { get; set; }

        /// <summary>
        /// licenseGetter is waited on synchronously in Run, and its failure only marks the license
        /// step as failed.
        /// </summary>
        public CSServiceInstaller(MainWindow owner, Func<Task> licenseGetter) : base(owner)
        {            
            LicenseGetter = licenseGetter;
        }

        protected override bool Run()
        {            
            Owner.StartAction($"Testing old service {ServiceName}...");
            // A service with the same name is uninstalled first, so Install below starts with no
            // service of that name registered.
            if(CSService.ServiceIsInstalled(ServiceName))
            {
                Owner.EndAction("found");

                Owner.StartAction($"Uninstalling old service {ServiceName}...");
                Library.CSService.Uninstall(ServiceName);
                Owner.EndAction("ok");
            }
            else
            {
                Owner.EndAction("not found");
            }
            
            Owner.StartAction($"Copying {ServiceName} service files...");
            // The copy must finish before the link is made and before the config in
            // RealDestinationDir is read.
            CSDirectoriesFiles.CopyAll(SourceDir, RealDestinationDir, true);

            // The StringWriter collects MakeHardLink's output. On failure, the
            // ApplicationException carries that text and both paths, with the original exception
            // as its inner exception.
            using (var sw = new StringWriter())
            {
                try
                {
                    Lantavex.Base.FileSystemUtils.MakeHardLink(DestinationDir, RealDestinationDir, sw);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(sw.ToString() + $"\n link path {DestinationDir}, destination {RealDestinationDir}", ex);
                }
            }

            Owner.EndAction("ok");

            
            Owner.StartAction($"Modifying {ConfigFilePath}...");
            ModifyConfig(ConfigFilePath);            
            Owner.EndAction("ok");

            Owner.StartAction("Setting url ACL...");
            // Each prefix is granted to AcountName. These ports are fixed here and are not read
            // from the config.
            CSNETSH.SetHttpUrlAcl("http://+:43532/", AcountName);
            CSNETSH.SetHttpUrlAcl("https://+:43533/", AcountName);
            CSNETSH.SetHttpUrlAcl("http://+:43534/", AcountName);
            CSNETSH.SetHttpUrlAcl("http://+:43538/", AcountName);
            Owner.EndAction("ok");

            Owner.StartAction("Adding 'Service Logon Right'...");
            // Gives AcountName the right that Install below needs in order to use that account as
            // the service's logon.
            CSLSA.SetRight(AcountName, "SeServiceLogonRight");
            Owner.EndAction("ok");

            Owner.StartAction("Allowing csbehere ports...");
            AllowPorts(ConfigFilePath);
            Owner.EndAction("ok");

            Owner.StartAction("Creating event source...");
            brironex.EventLogWriter.EnsureEventSource();
            Owner.EndAction("ok");

            
            Owner.StartAction("Requesting license...");
            try
            {
                // Wait wraps a task failure in an AggregateException, so the reported message is
                // the aggregate's message rather than the inner one. Either way, installation
                // continues.
                LicenseGetter().Wait();
                Owner.EndAction("ok");
            }
            catch(Exception ex)
            {
                Owner.EndAction("failed: " + ex.Message);
            }
            

            Owner.StartAction($"Installing service {ServiceName}...");
            // instanceName stays null unless SQLServer is reached over shared memory. In that case
            // the local SQL Server service name is passed to Install. Example: a default instance
            // reports MSSQLSERVER and is kept as is, while a named instance SQLEXPRESS becomes
            // MSSQL$SQLEXPRESS.
            string instanceName = null;
            if (CSSqlServer.IsConnectedViaSharedMemory(SQLServer))
            {
                instanceName = ((object[][])CSSqlServer.SqlDataQuery("select @@servicename", SQLServer))[0][0].ToString();
                if (instanceName != "MSSQLSERVER")
                    instanceName = "MSSQL$" + instanceName;
            }
            CSService.Install(ServiceName, DisplayName, ServiceFilePath, Library.ServiceBootFlag.AutoStart, AcountName, AcountPassword, instanceName);
            Owner.EndAction("ok");

            
            Owner.StartAction("Adding right to start service");
            // Translate throws IdentityNotMappedException when AcountName cannot be resolved to a
            // SID.
            SecurityIdentifier sid = (SecurityIdentifier)(new NTAccount(AcountName)).Translate(typeof(SecurityIdentifier));
            CSService.SetServicePermissions(ServiceName, sid, CSService.ServiceAccess.SERVICE_START);
            Owner.EndAction("ok");

            Owner.StartAction($"Starting service {ServiceName}...");
            try
            {                
                CSService.StartServiceAsync(ServiceName);
                Owner.EndAction("ok");
            }
            catch(Exception e)
            {
                Owner.EndAction("failed: " + e.Message);
            }

            // Returns true even after a failed license or start step; those outcomes appear only
            // in the EndAction text.
            return true;
        }
        


        /// <summary>
        /// Rewrites the copied service config. The connection string named by
        /// ServiceAppConfConnectStringName gets the server, database and SQL login. LocalDbContext
        /// gets the same server and database with integrated security. ClearAppSettings is called
        /// before the Clients entry is added, and the licensing URL and the certificate find value
        /// are set last.
        /// </summary>
        private void ModifyConfig(string configPath)
        {
            var entconn = new System.Data.EntityClient.EntityConnectionStringBuilder(
                            CSAppConfig.GetConnectionString(
                            configPath, Installer.Properties.Resources.ServiceAppConfConnectStringName));

            // DataSource is the name that @@servername returns through SQLServer, not SQLServer
            // itself. Any other provider keywords already in the string are kept.
            var sqlconn = new System.Data.SqlClient.SqlConnectionStringBuilder(entconn.ProviderConnectionString)
            { DataSource = ((object[][])CSSqlServer.SqlDataQuery("select @@servername", SQLServer))[0][0].ToString(), InitialCatalog = Database, UserID = SQLUser, Password = SQLPasswd, IntegratedSecurity = false };

            entconn.ProviderConnectionString = sqlconn.ConnectionString;

            CSAppConfig.SetConnectionString(configPath, Installer.Properties.Resources.ServiceAppConfConnectStringName,
                entconn.ConnectionString);
           
            // The same builder is reused, so LocalDbContext inherits DataSource and InitialCatalog
            // but swaps the SQL login for integrated security with an empty user and password.
            sqlconn.IntegratedSecurity = true;
            sqlconn.UserID = string.Empty;
            sqlconn.Password = string.Empty;

            entconn.ProviderConnectionString = sqlconn.ConnectionString;
            CSAppConfig.SetConnectionString(configPath, "LocalDbContext",
                entconn.ConnectionString);

            CSAppConfig.ClearAppSettings(configPath);
            CSAppConfig.SetAppSettings(configPath, "Clients", ClientFilePath);

            CSAppConfig.SetLicencingServiceURL(configPath, licenseurl);
            
            CSAppConfig.SetServiceCertificate(configPath, "findValue", CertificateName);
        }

        /// <summary>
        /// Opens firewall ports read from the edited config. The port of every hwCommunication
        /// endPoint goes into one TCP rule and one UDP rule. The ports of the net.tcp, https and
        /// ThirdPartyAccess base addresses go into a further TCP rule. Every rule is named
        /// DisplayName.
        /// </summary>
        private void AllowPorts(string configPath)
        {
            var epPortList = new System.Collections.Generic.List<ushort>();
            var nodeList = CSAppConfig.FindNodes(configPath, "/configuration/hwCommunication/endPoints/endPoint");
            foreach (System.Xml.XmlNode n in nodeList)
            {
                // A missing port attribute throws NullReferenceException, and a value above 65535
                // or a non-number makes ushort.Parse throw. Example: ports 5000 and 5001 are
                // joined as "5000,5001".
                epPortList.Add(ushort.Parse(n.Attributes["port"].Value));
            }
            CSWinFirewall.AddTCPInRule(DisplayName, "", "", string.Join(",", epPortList));
            CSWinFirewall.AddUDPInRule(DisplayName, "", "", string.Join(",", epPortList));

            var hsPortList = new System.Collections.Generic.List<int>();
            // Each query picks an add element whose baseAddress contains the given text. Uri.Port
            // returns the scheme's default port when none is written, for example 443 for https. A
            // missing node throws NullReferenceException.
            var n1 = CSAppConfig.FindNode(configPath, "/configuration/system.serviceModel/services/service/host/baseAddresses/add[contains(@baseAddress,'net.tcp')]");
            hsPortList.Add(new Uri(n1.Attributes["baseAddress"].Value).Port);
            var n2 = CSAppConfig.FindNode(configPath, "/configuration/system.serviceModel/services/service/host/baseAddresses/add[contains(@baseAddress, 'https')]");
            hsPortList.Add(new Uri(n2.Attributes["baseAddress"].Value).Port);
            var n3 = CSAppConfig.FindNode(configPath, "/configuration/system.serviceModel/services/service/host/baseAddresses/add[contains(@baseAddress, 'ThirdPartyAccess')]");
            hsPortList.Add(new Uri(n3.Attributes["baseAddress"].Value).Port);
            CSWinFirewall.AddTCPInRule(DisplayName, "", "", string.Join(",", hsPortList));
        }
    }
}
