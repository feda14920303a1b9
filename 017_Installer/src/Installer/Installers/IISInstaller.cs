/*
 * Deploys the web application under IIS through Run, in a fixed order. It enables IIS features,
 * copies the web files into a folder with a GUID suffix, and links PhysicalAppPath\csbehere to
 * that folder. It then creates the pool, creates or updates the application on the link path,
 * points the copied Conns.config at the chosen database, and appends the site and virtual path to
 * the service's WebApps setting. Run returns false only when enabling IIS fails; the later steps
 * report failure by throwing.
 */
using Lantavex.Base;
using System;
using System.IO;
using System.Security.Principal;
using System.Xml;
using Library;
using System.Security.Cryptography.X509Certificates;
using System.Configuration;

namespace Installer.Installers
{
    class IISInstaller : AInstaller
    {
        public string WebSite { get; set; } = "Default Web Site";
        public string PhysicalAppPath { get; set; }
        public string ServiceExePath { get; set; }
        public string DatabaseName { get; set; }
        public string PoolName { get; set; }

        public const int DEFAULT_PORT = 80;
        public int Port { get; set; }
        public string ReportServerUrl { get; set; }

        public string ServerName { get; set; }
        public string UserName { get; set; }
        public string UserPasswd { get; set; }
        public string VirtualAppPath { get; set; }

        public IISInstaller(IInstallerMain owner) : base(owner)
        {
            Port = DEFAULT_PORT;
        }

                
        private bool InstallIIS()
        {
            Owner.StartAction($"Installing IIS features...");

            // EnableIIS returns null on success and error text otherwise; that text is shown after
            // "failed:".
            string err = CSIIS.EnableIIS();
            if (err == null)
                Owner.EndAction("ok");
            else
                Owner.EndAction("failed: \n" + err);
            return err == null;
        }


        private void CopyFiles(string realPath)
        {
            Owner.StartAction("Copying files...");

            // The source is the installer's own web files folder, not PhysicalAppPath.
            CSDirectoriesFiles.CopyAll(InstallerConsts.WebFilesFolderInInstaller, realPath, true);
            Owner.EndAction("ok");
        }

        private void MakeHardLink(string physicalPath, string realPath)
        {
            Owner.StartAction("Making link...");

            // The StringWriter collects MakeHardLink's output so that the rethrown
            // ApplicationException carries that text and both paths, with the original exception
            // as its inner exception.
            using (StringWriter sw = new StringWriter())
            {
                try
                {
                    FileSystemUtils.MakeHardLink(physicalPath, realPath, sw);
                }
                catch (Exception ex)
                {
                    throw new ApplicationException(sw.ToString() + $"\n link path {physicalPath}, destination {realPath}", ex);
                }
            }
            Owner.EndAction("ok");
        }

        private void ConfigureIIS(string physicalPath, string virtualPath)
        {

            Owner.StartAction("Creating IIS application pool...");
            CSIIS.CreateApplicationPool(PoolName);
            Owner.EndAction("ok");


            // A missing application is created; an existing one is passed the same physical path
            // and pool through UpdateApplication, so a reinstall reaches the same virtual path.
            if (!CSIIS.HasApplication(WebSite, virtualPath))
            {
                Owner.StartAction($"Creating IIS {WebSite} Application...");
                CSIIS.CreateApplication(WebSite, virtualPath, physicalPath, PoolName);
                Owner.EndAction("ok");
            }
            else
            {
                Owner.StartAction($"Updating IIS {WebSite} Application...");
                CSIIS.UpdateApplication(WebSite, virtualPath, physicalPath, PoolName);
                Owner.EndAction("ok");
            }
        }

        void RegisterWebInServiceConfig(string virtualPath)
        {
            Owner.StartAction($"Adding new web reference to configuration of {Path.GetFileName(ServiceExePath)}...");
            // OpenExeConfiguration loads ServiceExePath plus ".config", and Save writes the
            // changes back to that file.
            var config = ConfigurationManager.OpenExeConfiguration(ServiceExePath);


            // WebApps holds WebSite:virtualPath entries joined by ';'. Example: "Default Web
            // Site:/a" plus /b becomes "Default Web Site:/a;Default Web Site:/b". Nothing checks
            // for an existing entry, so a repeated install appends it again.
            KeyValueConfigurationElement setting = config.AppSettings.Settings["WebApps"];
            if (setting == null)
            {
                config.AppSettings.Settings.Add("WebApps", WebSite + ":" + virtualPath);
            }
            else
            {
                setting.Value += ";" + WebSite + ":" + virtualPath;
            }

            config.Save();

            Owner.EndAction("ok");
        }

        void ModifyConnectionConfig(string connectionConfigPath)
        {
            Owner.StartAction($"Modification {Path.GetFileName(connectionConfigPath)}...");
            
            // GlobalConnectionString must have the form name=<key>, matched without regard to
            // case. Example: "name=Foo" gives the key Foo, which is then compared with each
            // entry's name attribute.
            if(!CSBeHereEFModel.CsbehereDbContext.GlobalConnectionString.StartsWith("name=",StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("malformed globalconnectionstring: " + CSBeHereEFModel.CsbehereDbContext.GlobalConnectionString);
            }

            string connectionGlobalStrName = CSBeHereEFModel.CsbehereDbContext.GlobalConnectionString
                .Substring("name=".Length);
            
            XmlDocument doc = new XmlDocument();
            doc.Load(connectionConfigPath);

            // If the root element is not connectionStrings, SelectSingleNode returns null and
            // reading ChildNodes throws.
            var list = doc.SelectSingleNode( "/connectionStrings").ChildNodes;

            foreach(XmlNode n in list)
            {
                // Comment nodes have no Attributes, so the null-conditional chain yields null and
                // they never match.
                var name = n.Attributes?["name"]?.Value;

                if(name == connectionGlobalStrName)
                {
                    var connAttrib = n.Attributes["connectionString"];

                    var entconn = new System.Data.EntityClient.EntityConnectionStringBuilder(connAttrib.Value);
                    // Only the server, database and SQL login are replaced. The other provider
                    // keywords, along with the entity metadata and provider parts, are kept.
                    var sqlconn = new System.Data.SqlClient.SqlConnectionStringBuilder(entconn.ProviderConnectionString)
                    { DataSource = ServerName, InitialCatalog = DatabaseName, UserID = UserName, Password = UserPasswd, IntegratedSecurity = false};

                    entconn.ProviderConnectionString = sqlconn.ConnectionString;
                    connAttrib.Value = entconn.ConnectionString;

                    // Saves after the first matching entry and returns, so any later entry with
                    // the same name is left unchanged.
                    doc.Save(connectionConfigPath);

                    Owner.EndAction("ok");

                    return;
                }
            }

            throw new Exception($"Connectionstring {connectionGlobalStrName} not found in {connectionConfigPath}");
        }

        protected override bool Run()
        {
            if (!InstallIIS())
                return false;

            // realPath is the link that IIS and Conns.config go through, and realRealPath is the
            // unique folder that holds the files. Example: PhysicalAppPath C:\inetpub gives
            // C:\inetpub\csbehere linked to C:\inetpub\csbehere_<guid>.
            string realPath = Path.Combine(PhysicalAppPath, "csbehere");
            string realRealPath = realPath.TrimEnd('\\') + "_" + Guid.NewGuid().ToString();
            // Adds a leading slash when it is missing, so "app" becomes "/app".
            string webVirtualPath = (VirtualAppPath.StartsWith("/") ? VirtualAppPath : "/" + VirtualAppPath);
            string connectionConfigPath = Path.Combine(realPath, "Conns.config");

            // The files must be copied and linked before ConfigureIIS and ModifyConnectionConfig
            // use realPath.
            CopyFiles(realRealPath);
            MakeHardLink(realPath, realRealPath);

            ConfigureIIS(realPath, webVirtualPath);

            ModifyConnectionConfig(connectionConfigPath);

            RegisterWebInServiceConfig(webVirtualPath);

            return true;
        }
    }
}
