/*
 * Copies the client files into a folder with a unique suffix and links DestinationDir to it. It
 * then points the client config's endpoints at Server and CertificateName and creates the chosen
 * shortcuts, reporting each stage to the owner. Shortcuts target DestinationDir, not the suffixed
 * folder. Ready checks every public string property, so DestinationDir, SourceDir, Server,
 * CertificateName and IISVirtualPath must all be non-null, even when no web shortcut is wanted.
 */
using System;
using System.IO;
using System.Xml;
using Library;

namespace Installer.Installers
{
    class ClientInstaller: AInstaller
    {
        /// <summary>
        /// A new GUID per installer instance, so installs to the same DestinationDir copy into
        /// distinct folders.
        /// </summary>
        private String InstallationName = Guid.NewGuid().ToString();

        public string DestinationDir { get; set; }

        private string RealDestinationDir { 
            get
            {
                // Trailing backslashes are trimmed first so the suffix joins the folder name
                // itself: C:\CsBehere\ becomes C:\CsBehere_<guid>.
                return DestinationDir.TrimEnd('\\') + "_" + InstallationName;
            }
        }


        public string SourceDir { get; set; }

        public string Server { get; set; }

        public string CertificateName { get; set; }

        public bool DesktopShortcut { get; set; }

        public bool WebDesktopShortcut { get; set; }
        public bool StartShortcut { get; set; }

        public string IISVirtualPath { get; set; }

        public ClientInstaller(MainWindow owner) : base(owner)
        {
        }

        protected override bool Run()
        {
            Owner.StartAction("Copying client files...");
            Library.CSDirectoriesFiles.CopyAll(SourceDir, RealDestinationDir, true);
            System.IO.StringWriter swHardLink = new StringWriter();
            try
            {
                // Creates the link at DestinationDir pointing to the suffixed folder. On failure,
                // whatever MakeHardLink wrote to swHardLink goes into the ApplicationException
                // message with both paths, and the original exception becomes the inner exception.
                Lantavex.Base.FileSystemUtils.MakeHardLink(DestinationDir, RealDestinationDir, swHardLink);
            }
            catch (System.Exception ex)
            {
                throw new System.ApplicationException(swHardLink.ToString()+"\n link path " + DestinationDir + ", destination "+RealDestinationDir, ex);                
            }
            Owner.EndAction("ok");

            Owner.StartAction("Modifying client config...");
            // The config is edited in the suffixed folder where the files were copied; its file
            // name is the ClientFileName resource plus ".config".
            String configPath = System.IO.Path.Combine(RealDestinationDir, Properties.Resources.ClientFileName) + ".config";
            ModifyConfig(configPath);
            Owner.EndAction("ok");

            Owner.StartAction("Creating client shortcuts...");
            AddShortcuts();
            Owner.EndAction("ok");

            return true;
        }

        private void AddShortcuts()
        {
            IWshRuntimeLibrary.WshShell wsh = new IWshRuntimeLibrary.WshShell();
            
            // The start-menu and desktop shortcuts both run the executable through DestinationDir;
            // only the start-menu one sets an icon file.
            if (StartShortcut)
            {
                String shortcutPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "CsBehere.lnk");
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
                shortcut.Description = "CsBehere client";
                shortcut.IconLocation = System.IO.Path.Combine(DestinationDir, "csbehere.ico");
                shortcut.TargetPath = System.IO.Path.Combine(DestinationDir, Properties.Resources.ClientFileName);
                shortcut.Save();
            }
            if (DesktopShortcut)
            {
                String shortcutPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "CsBehere.lnk");
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
                shortcut.Description = "CsBehere client";
                shortcut.TargetPath = System.IO.Path.Combine(DestinationDir, Properties.Resources.ClientFileName);
                shortcut.Save();
            }

            if (WebDesktopShortcut)
            {
                String shortcutPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "CsBehere Web.lnk");
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
                shortcut.Description = "CsBehere Web client";
                shortcut.IconLocation = System.IO.Path.Combine(DestinationDir, Properties.Resources.ClientFileName);
                shortcut.TargetPath = new Uri("http://localhost/" + IISVirtualPath).AbsoluteUri;
                shortcut.Save();
            }
        }

        private void ModifyConfig(String configPath)
        {
            // Rewrites every WCF client endpoint in the config, then saves the document back to
            // the same path.
            XmlDocument cfg = CSAppConfig.LoadConfig(configPath);

            // change the server name
            foreach (XmlNode xn in cfg.SelectNodes("/configuration/system.serviceModel/client/endpoint"))
            {
                UriBuilder ub = new UriBuilder(xn.Attributes["address"].Value);
                ub.Host = Server;
                xn.Attributes["address"].Value = ub.Uri.ToString();
                XmlAttribute a_name = xn.Attributes["name"];
                // When present, the endpoint's name attribute is also set to the server name.
                if (!Object.ReferenceEquals(a_name, null))
                {
                    a_name.Value = this.Server;
                }
                // When the endpoint has an identity/dns element, its value attribute becomes
                // CertificateName.
                XmlNode xn2 = xn.SelectSingleNode("./identity/dns");
                if (!Object.ReferenceEquals(xn2, null))
                {
                    a_name = xn2.Attributes["value"];
                    if (!Object.ReferenceEquals(a_name, null))
                    {
                        a_name.Value = this.CertificateName;
                    }
                }



            }

            cfg.Save(configPath);
        }
    }
}
