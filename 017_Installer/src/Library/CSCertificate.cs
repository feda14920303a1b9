using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Library
{
    public static class CSCertificate
    {
        /// <summary>
        /// A self-signed server certificate for the name, valid from now for the years, with an
        /// exportable RSA key kept in the machine's key store.
        /// </summary>
        public static X509Certificate2 CreateSelfSignedCertificate(string name, int years)
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=" + name, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName(name);
                request.CertificateExtensions.Add(san.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(years)))
                    return new X509Certificate2(cert.Export(X509ContentType.Pfx), (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.Exportable);
            }
        }

        /// <summary>
        /// Puts the certificate into LocalMachine\My and gives the account the rights on its private
        /// key file.
        /// </summary>
        public static void Install(X509Certificate2 cert, string account, FileSystemRights[] rights)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(cert);
            }
            finally
            {
                store.Close();
            }
            string keyFile = PrivateKeyFile(cert);
            foreach (var right in rights)
                CSDirectoriesFiles.AddFileSecurity(keyFile, account, right, AccessControlType.Allow);
        }

        static string PrivateKeyFile(X509Certificate2 cert)
        {
            string crypto = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Crypto");
            var key = cert.GetRSAPrivateKey();
            if (key is RSACng cng)
                return Path.Combine(crypto, "Keys", cng.Key.UniqueName);
            return Path.Combine(crypto, "RSA", "MachineKeys", ((RSACryptoServiceProvider)key).CspKeyContainerInfo.UniqueKeyContainerName);
        }

        /// <summary>
        /// Binds the certificate to ip:port in http.sys, replacing an earlier binding.
        /// </summary>
        public static void HttpSetSSLCert(string ipPort, string thumbprint, string appId)
        {
            Tool.Run("netsh.exe", "http delete sslcert ipport=" + ipPort, out _);
            Tool.Run("netsh.exe", $"http add sslcert ipport={ipPort} certhash={thumbprint} appid={appId}");
        }
    }
}
