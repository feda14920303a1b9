/*
 * Starts the server through ServerFixture and one copy of the web site for the tests, and stops
 * them all in Dispose. StartSite finds the solution folder and copies the site's config files and
 * its bin, Views and Scripts folders to a new temporary folder. It points the entity connection
 * string at the test database, sets LogPage, then runs WebHost.exe under mono and waits for its
 * first output line. More sites can be started later on other ports; each is recorded with its
 * folder so Dispose can kill it and delete the copy. Browser, PostForm and Text are the HTTP
 * helpers the web tests share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using CSBeHere.Tests.Server;
using CSBeHereEFModel;

namespace CSBeHere.Tests.Web
{
    /// <summary>
    /// The server (ServerFixture) and the web site as the README starts it, through the host
    /// stand-in, from a copy of the site whose Conns.config points at the test database the way
    /// 017's IISInstaller rewrites it.
    /// </summary>
    public class WebFixture : IDisposable
    {
        /// <summary>
        /// Ends with a slash, so a relative request such as "Login/Index" resolves under it.
        /// </summary>
        public const string Url = "http://127.0.0.1:43540/";
        /// <summary>
        /// Created by the field initializer before the constructor body runs, and disposed last in
        /// Dispose.
        /// </summary>
        readonly ServerFixture _server = new ServerFixture();
        /// <summary>
        /// Each site process with its temporary folder; StartSite adds to it, and Dispose cleans up
        /// every entry.
        /// </summary>
        readonly List<(Process process, string dir)> _sites = new List<(Process, string)>();

        public WebFixture()
        {
            // A throwing constructor leaves no fixture object to dispose, so the server and any
            // started site are released here before rethrowing.
            try
            {
                StartSite(Url, true);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void StartSite(string url, bool logPage)
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binaries to the folder holding CSBeHere.slnx; the site
            // sources are found relative to it.
            while (!File.Exists(Path.Combine(root.FullName, "CSBeHere.slnx")))
                root = root.Parent;
            var dir = Path.Combine(Path.GetTempPath(), "csbeheresite-" + Guid.NewGuid().ToString("N"));
            var site = Path.Combine(root.FullName, "013_CSBeHereWEB");
            foreach (var file in new[] { "Global.asax", "Web.config", "Conns.config" })
                Copy(Path.Combine(site, file), Path.Combine(dir, file));
            foreach (var folder in new[] { "bin", "Views", "Scripts" })
                foreach (var file in Directory.GetFiles(Path.Combine(site, folder), "*", SearchOption.AllDirectories))
                    Copy(file, Path.Combine(dir, folder, file.Substring(Path.Combine(site, folder).Length + 1)));

            var conns = XDocument.Load(Path.Combine(dir, "Conns.config"));
            var add = conns.Root.Element("add");
            // Only the provider part of the entity connection string is replaced, so the model
            // metadata in the copied string stays as it was.
            add.SetAttributeValue("connectionString", new System.Data.Entity.Core.EntityClient.EntityConnectionStringBuilder((string)add.Attribute("connectionString")) { ProviderConnectionString = CsbehereDbContext.SqlConnectionString }.ConnectionString);
            conns.Save(Path.Combine(dir, "Conns.config"));
            var config = XDocument.Load(Path.Combine(dir, "Web.config"));
            // Single throws unless Web.config has exactly one LogPage key.
            config.Root.Element("appSettings").Elements("add").Single(e => (string)e.Attribute("key") == "LogPage").SetAttributeValue("value", logPage ? "true" : "false");
            config.Save(Path.Combine(dir, "Web.config"));

            // The host gets the copied folder and the address to listen on; its output is
            // redirected so the first line can be read.
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(dir, "bin", "WebHost.exe")}\" \"{dir}\" {url}") { UseShellExecute = false, RedirectStandardOutput = true });
            _sites.Add((process, dir));
            // Blocks until the host writes a line. A line that does not start with "Listening"
            // throws, and the caller's cleanup stops the process.
            if (!process.StandardOutput.ReadLine()?.StartsWith("Listening") == true)
                throw new Exception("the web site did not start");
        }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            // File.Copy does not overwrite; the folder is new for each StartSite call.
            File.Copy(from, to);
        }

        /// <summary>
        /// A browser: it keeps the cookies and follows redirects.
        /// </summary>
        public class Browser : HttpClient
        {
            /// <summary>
            /// The container shared with the handler, so cookies set by the site are sent on later
            /// requests and can be read by tests.
            /// </summary>
            public CookieContainer Cookies { get; }

            public Browser(string url = Url) : this(new CookieContainer(), url)
            {
            }

            /// <summary>
            /// The handler follows redirects by default, so a response's RequestMessage.RequestUri
            /// is the last address reached, which the tests use to see where the site sent them.
            /// </summary>
            Browser(CookieContainer cookies, string url) : base(new HttpClientHandler { CookieContainer = cookies })
            {
                Cookies = cookies;
                BaseAddress = new Uri(url);
                Timeout = TimeSpan.FromMinutes(2);
            }

            /// <summary>
            /// Null when the site has set no cookie of that name for the base address.
            /// </summary>
            public string Cookie(string name) => Cookies.GetCookies(BaseAddress)[name]?.Value;
        }

        /// <summary>
        /// Posts the form of the page at formUrl with its antiforgery token and the given fields.
        /// </summary>
        public static HttpResponseMessage PostForm(HttpClient browser, string formUrl, string action, params (string, string)[] fields)
        {
            // Loads the form page with the same browser, so the token matches that browser's
            // cookies.
            var page = browser.GetStringAsync(formUrl).Result;
            // The pattern needs the attributes in the order name, type, value; without a match the
            // token becomes an empty string.
            var token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var values = fields.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)).Append(new KeyValuePair<string, string>("__RequestVerificationToken", token));
            return browser.PostAsync(action, new FormUrlEncodedContent(values)).Result;
        }

        /// <summary>
        /// Decodes HTML entities, so tests can match text with diacritics and quotes as written.
        /// </summary>
        public static string Text(HttpResponseMessage response) => WebUtility.HtmlDecode(response.Content.ReadAsStringAsync().Result);

        public void Dispose()
        {
            foreach (var (process, dir) in _sites)
            {
                // Kills only a process still running, then waits so its folder is no longer in use
                // when it is deleted.
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
                Directory.Delete(dir, true);
            }
            _server.Dispose();
        }
    }
}
