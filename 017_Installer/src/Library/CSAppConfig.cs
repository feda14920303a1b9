/*
 * Reads and edits a program's XML .config file. Each public method loads the file afresh from disk
 * with LoadConfig, finds nodes by XPath and, for edits, saves the document back to the same path,
 * so no document is shared between calls. Connection strings are found by their name attribute and
 * app settings by their key attribute.
 */
using System.Xml;

namespace Library
{
    /// <summary>
    /// Reads and edits a program's .config file as XML; each change is saved at once.
    /// </summary>
    public static class CSAppConfig
    {
        public static XmlDocument LoadConfig(string path)
        {
            var doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        /// <summary>
        /// The returned nodes belong to a document that is never saved, so changing them does not
        /// change the file.
        /// </summary>
        public static XmlNodeList FindNodes(string path, string xpath) => LoadConfig(path).SelectNodes(xpath);

        public static XmlNode FindNode(string path, string xpath) => LoadConfig(path).SelectSingleNode(xpath);

        /// <summary>
        /// Returns the first add element with the name and throws when none exists, so getting or
        /// setting an unknown connection string fails instead of adding one.
        /// </summary>
        static XmlElement ConnectionString(XmlDocument doc, string name)
        {
            foreach (XmlElement add in doc.SelectNodes("/configuration/connectionStrings/add"))
                if (add.GetAttribute("name") == name)
                    return add;
            throw new XmlException($"Connection string {name} not found");
        }

        public static string GetConnectionString(string path, string name) => ConnectionString(LoadConfig(path), name).GetAttribute("connectionString");

        public static void SetConnectionString(string path, string name, string value)
        {
            var doc = LoadConfig(path);
            ConnectionString(doc, name).SetAttribute("connectionString", value);
            doc.Save(path);
        }

        public static void ClearAppSettings(string path)
        {
            var doc = LoadConfig(path);
            var settings = doc.SelectSingleNode("/configuration/appSettings");
            // RemoveAll drops both the child elements and the attributes of appSettings; the file
            // is saved even when the section is absent.
            if (settings != null)
                settings.RemoveAll();
            doc.Save(path);
        }

        public static void SetAppSettings(string path, string key, string value)
        {
            var doc = LoadConfig(path);
            // A missing appSettings section is created under the root element before the key is
            // looked up.
            var settings = doc.SelectSingleNode("/configuration/appSettings") ?? doc.DocumentElement.AppendChild(doc.CreateElement("appSettings"));
            XmlElement add = null;
            // The loop does not stop at a match, so when several entries share the key, only the
            // last one is changed.
            foreach (XmlElement a in settings.SelectNodes("add"))
                if (a.GetAttribute("key") == key)
                    add = a;
            // An unknown key gets a new add element appended at the end of the section.
            if (add == null)
            {
                add = doc.CreateElement("add");
                add.SetAttribute("key", key);
                settings.AppendChild(add);
            }
            add.SetAttribute("value", value);
            doc.Save(path);
        }

        /// <summary>
        /// The address of the client endpoint of the contract LicensingService.ILicensing.
        /// </summary>
        public static void SetLicencingServiceURL(string path, string url)
        {
            var doc = LoadConfig(path);
            // Every endpoint with that contract gets the address; when none match, the file is
            // saved unchanged.
            foreach (XmlElement endpoint in doc.SelectNodes("/configuration/system.serviceModel/client/endpoint"))
                if (endpoint.GetAttribute("contract") == "LicensingService.ILicensing")
                    endpoint.SetAttribute("address", url);
            doc.Save(path);
        }

        /// <summary>
        /// Sets the attribute of each serviceCertificate of the service behaviours.
        /// </summary>
        public static void SetServiceCertificate(string path, string attribute, string value)
        {
            var doc = LoadConfig(path);
            // The attribute is set on the certificate of every service behaviour, not just one.
            foreach (XmlElement cert in doc.SelectNodes("/configuration/system.serviceModel/behaviors/serviceBehaviors/behavior/serviceCredentials/serviceCertificate"))
                cert.SetAttribute(attribute, value);
            doc.Save(path);
        }
    }
}
