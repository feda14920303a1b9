/*
 * Runs the server and the licensing program under Mono for tests. The server runs from a temporary
 * copy of its build output, with its config's connection rewritten to the test database. The
 * constructor copies the files, rewrites the config, then starts the licensing program and then
 * the server. It waits for each to print its ready text before going on. If any step fails, the
 * constructor disposes whatever it has already started and rethrows. Dispose kills both processes
 * and deletes the folder. Notified is static and uses the shared connection instance rather than
 * the fixture's processes.
 */
using System;
using System.Collections.Concurrent;
using System.Data.Entity.Core.EntityClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CSBeHereEFModel;
using CSBeHereSrvAccess;
using Xunit;

namespace CSBeHere.Tests.Server
{
    /// <summary>
    /// The server as the README starts it (009's build output, -console), in a folder of its own
    /// whose config points at the test database the way 017's installer rewrites it, and the
    /// licensing stand-in. Needs the Database collection's fixture first.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// A new folder for each fixture, under the temp path.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "csbeheresrv-" + Guid.NewGuid().ToString("N"));
        readonly Process _licensing;
        readonly Process _server;

        public ServerFixture()
        {
            try
            {
                // Climbs from the test output folder to the folder that holds the solution file.
                var testbin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                var root = testbin;
                while (!File.Exists(Path.Combine(root.FullName, "CSBeHere.slnx")))
                    root = root.Parent;
                // The build output is taken from the same configuration folder name as the tests'
                // own output.
                Copy(new DirectoryInfo(Path.Combine(root.FullName, "009_brironex", "bin", testbin.Parent.Name, "net48")), _dir);

                var config = Path.Combine(_dir, "csbeheresrv.exe.config");
                var xml = XDocument.Load(config);
                var connection = xml.Root.Element("connectionStrings").Elements("add").Single(e => (string)e.Attribute("name") == "CsbehereDbContext");
                // The builder keeps the entity metadata and provider and replaces only the
                // provider connection string with the test database's.
                connection.SetAttributeValue("connectionString", new EntityConnectionStringBuilder((string)connection.Attribute("connectionString")) { ProviderConnectionString = CsbehereDbContext.SqlConnectionString }.ConnectionString);
                xml.Save(config);

                // Each process counts as started only once its output contains the given text.
                _licensing = Start(Path.Combine(testbin.FullName, "LicensingServer.exe"), "", "refuses every request");
                _server = Start(Path.Combine(_dir, "csbeheresrv.exe"), "-console", "Ctrl+C");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Copies recursively. CopyTo does not overwrite, which is fine because the target folder
        /// is new.
        /// </summary>
        static void Copy(DirectoryInfo from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in from.GetFiles())
                file.CopyTo(Path.Combine(to, file.Name));
            foreach (var dir in from.GetDirectories())
                Copy(dir, Path.Combine(to, dir.Name));
        }

        /// <summary>
        /// Runs the program under Mono in the server's folder until it prints the line saying it
        /// is ready.
        /// </summary>
        Process Start(string exe, string args, string ready)
        {
            // The exe path is quoted so folders with spaces still work. Both programs run in the
            // server's folder. Both streams are redirected so their output can go into the error
            // message.
            var process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {args}")
                {
                    WorkingDirectory = _dir,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                }
            };
            var started = new ManualResetEventSlim();
            var output = new System.Text.StringBuilder();
            // The handlers run on other threads, so output is appended under a lock. At the end of
            // a stream Data is null, which the null check skips.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); if (e.Data?.Contains(ready) == true) started.Set(); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Checks every 100 ms whether the process has exited or the one-minute deadline has
            // passed. In either case the process is killed if still running and awaited, and the
            // collected output is thrown.
            var deadline = DateTime.Now.AddMinutes(1);
            while (!started.Wait(100))
                if (process.HasExited || DateTime.Now > deadline)
                {
                    if (!process.HasExited)
                        process.Kill();
                    process.WaitForExit();
                    lock (output)
                        throw new Exception($"{Path.GetFileName(exe)} did not start:\n{output}");
                }
            return process;
        }

        /// <summary>
        /// The authentication that reaches the person's notification session, opened as the desktop
        /// opens it (CSBehereSrvConnection), while the pass is made.
        /// </summary>
        public static int Notified(string nick, string password, Action pass)
        {
            // The event handler adds ids on another thread, and the test thread waits on the
            // collection.
            var reached = new BlockingCollection<int>();
            EventHandler<AuthenticationEventArgs> handler = (s, e) => reached.Add(e.AuthenticationID);
            var connection = CSBehereSrvConnection.Instance;
            connection.OnAuthentication += handler;
            // The session is connected before the pass, so the notification can reach it.
            connection.Connect(nick, password);
            try
            {
                pass();
                // Waits up to 10 seconds and returns only the first id that arrives.
                Assert.True(reached.TryTake(out var id, TimeSpan.FromSeconds(10)), "no notification reached the session");
                return id;
            }
            finally
            {
                // The handler is removed and all sessions are closed even on failure, so later
                // calls start with a clean connection.
                connection.OnAuthentication -= handler;
                connection.DisconnectAll();
            }
        }

        public void Dispose()
        {
            // Null processes, left by a constructor that failed partway, are skipped. The server
            // is stopped before the licensing program.
            foreach (var process in new[] { _server, _licensing }.Where(p => p != null))
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
            }
            // Deletes the copied folder and everything in it.
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }
    }
}
