using System;
using System.IO;
using System.Linq;
using ReportService2010;

namespace CSReportServer
{
    /// <summary>
    /// The report server's catalog (ReportService2010.asmx under the server URL), as the signed-in
    /// Windows user.
    /// </summary>
    public class ReportServer2010
    {
        readonly ReportingService2010 _service;

        public ReportServer2010(Uri serverUrl)
        {
            _service = new ReportingService2010 { Url = serverUrl.ToString().TrimEnd('/') + "/ReportService2010.asmx", UseDefaultCredentials = true };
        }

        public bool ExistsFolder(string path) => _service.GetItemType(path) == "Folder";

        public void CreateFolder(string name, string parent, Property[] properties) => _service.CreateFolder(name, parent, properties);

        public void CreateDataSource(string name, string parent, bool overwrite, DataSourceDefinition definition) => _service.CreateDataSource(name, parent, overwrite, definition, null);

        /// <summary>
        /// Publishes the file name from the local folder as the report named without its extension.
        /// </summary>
        public void PublishReport(string name, string parent, string localDir, bool overwrite)
        {
            _service.CreateCatalogItem("Report", Utilities.GetFileName(name), parent, overwrite, File.ReadAllBytes(Path.Combine(localDir, name)), null, out _);
        }

        /// <summary>
        /// Points every data source of the report at the shared data source.
        /// </summary>
        public void UpdateSharedDataSource(string reportPath, string dataSourcePath)
        {
            var sources = _service.GetItemDataSources(reportPath);
            foreach (var source in sources)
                source.Item = new DataSourceReference { Reference = dataSourcePath };
            _service.SetItemDataSources(reportPath, sources);
        }

        /// <summary>
        /// Gives the user the system role; null when done, a note when the user has a system policy
        /// already.
        /// </summary>
        public string AddSystemPolicy(string user, string role)
        {
            var policies = _service.GetSystemPolicies();
            if (policies.Any(p => string.Equals(p.GroupUserName, user, StringComparison.OrdinalIgnoreCase)))
                return "policy for " + user + " exists";
            _service.SetSystemPolicies(policies.Concat(new[] { new Policy { GroupUserName = user, Roles = new[] { new Role { Name = role } } } }).ToArray());
            return null;
        }

        /// <summary>
        /// Gives the user the role on the item, keeping its other policies (inherited ones too) when
        /// keepExisting.
        /// </summary>
        public void AddPolicy(string user, string role, string path, bool keepExisting)
        {
            var policies = keepExisting ? _service.GetPolicies(path, out _) : new Policy[0];
            _service.SetPolicies(path, policies.Where(p => !string.Equals(p.GroupUserName, user, StringComparison.OrdinalIgnoreCase))
                .Concat(new[] { new Policy { GroupUserName = user, Roles = new[] { new Role { Name = role } } } }).ToArray());
        }
    }

    /// <summary>
    /// Paths of the report server ("/a/b") and of local files ("C:\r\a.rdl").
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The last part without its extension: "/a/b" gives "b", "C:\r\a.rdl" gives "a".
        /// </summary>
        public static string GetFileName(string path) => Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1));

        /// <summary>
        /// All before the last part: "/a/b" gives "/a", "/a" gives "/", "C:\r\a.rdl" gives "C:\r".
        /// </summary>
        public static string GetDirectoryName(string path)
        {
            int i = path.LastIndexOfAny(new[] { '/', '\\' });
            return i <= 0 ? "/" : path.Substring(0, i);
        }
    }
}
