namespace Installer.Properties
{
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Installer.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// The server's executable in the service folder.
        /// </summary>
        internal static string ServiceFileName => ResourceManager.GetString("ServiceFileName");

        /// <summary>
        /// The name of the database connection in the server's .config.
        /// </summary>
        internal static string ServiceAppConfConnectStringName => ResourceManager.GetString("ServiceAppConfConnectStringName");

        /// <summary>
        /// The desktop client's executable in the client folder.
        /// </summary>
        internal static string ClientFileName => ResourceManager.GetString("ClientFileName");

        /// <summary>
        /// Years the service certificate is valid.
        /// </summary>
        internal static string CertificateValidity => ResourceManager.GetString("CertificateValidity");
    }
}
