/*
 * Creates a self-signed certificate named CertName and installs it, giving AccountName read rights
 * on it. It then binds the certificate by thumbprint to the IpPort endpoint for AppId through
 * HttpSetSSLCert. Each stage is reported to the owner with StartAction and EndAction. Ready
 * requires AccountName, AppId, CertName and IpPort to be non-null before Run starts.
 */
using System;
using System.Security.AccessControl;
using static Library.CSCertificate;

namespace Installer.Installers
{
    class CertificateInstaller: AInstaller
    {
        private const int DEFAULT_VALIDITY = 1;

        public string AccountName { get; set; }

        public string AppId { get; set; }

        public string CertName { get; set; }

        public string IpPort { get; set; }

        public int ValidTo { get; set; }

        public CertificateInstaller(MainWindow owner): base(owner)
        {
            ValidTo = DEFAULT_VALIDITY;
        }

        protected override bool Run()
        {
            Owner.StartAction("Creating certificate " + CertName + "...");
            // The lifetime comes from the CertificateValidity resource parsed as an integer; a
            // non-numeric value throws FormatException before any certificate exists.
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = Library.CSCertificate.CreateSelfSignedCertificate(CertName, Int32.Parse(Properties.Resources.CertificateValidity));
            cert.FriendlyName = CertName;
            Owner.EndAction("ok");

            Owner.StartAction("Installing certificate and adding rights to " + AccountName + "...");
            Library.CSCertificate.Install(cert, AccountName, new[] { FileSystemRights.Read, FileSystemRights.ReadAndExecute });
            Owner.EndAction("ok");

            Owner.StartAction("Pairing certificate with ip/port " + IpPort + "...");
            // The binding step is wrapped so the owner sees "error" for this action before the
            // exception propagates to the caller.
            try
            {
                HttpSetSSLCert(IpPort, cert.Thumbprint, AppId);
                Owner.EndAction("ok");
            }
            catch
            {
                Owner.EndAction("error");
                throw;
            }

            return true;
        }
    }
}
