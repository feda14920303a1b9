using System;
using System.IO;
using System.Threading.Tasks;
using CSBeHere.Tests.Database;
using Csbehere.commoncs;
using csbehereupd;
using SqlServerStandIn;
using Xunit;

namespace CSBeHere.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdatesEveryPartNamedOnTheCommandLine()
        {
            // A new Guid keeps the temp root unique, and the whole root is deleted in finally.
            var root = Path.Combine(Path.GetTempPath(), "csbehereupd-" + Guid.NewGuid());
            var archive = Path.Combine(root, "archive");
            var install = Path.Combine(root, "install");
            Directory.CreateDirectory(Path.Combine(archive, "srv", "bin"));
            Directory.CreateDirectory(Path.Combine(archive, "client"));
            File.WriteAllText(Path.Combine(archive, "srv", "bin", "csbeheresrv.exe"), "srv");
            File.WriteAllText(Path.Combine(archive, "client", "Csbehere.exe"), "client");
            Directory.CreateDirectory(Path.Combine(install, "srv"));
            // This file must survive the update, so the updater does not clear the target folder.
            File.WriteAllText(Path.Combine(install, "srv", "old.txt"), "old");
            var cwd = Environment.CurrentDirectory;
            // Main runs with the archive as current directory, which is restored in finally even
            // when an assertion fails.
            Environment.CurrentDirectory = archive;
            try
            {
                // Arguments come in pairs of part name and target folder. "service" installs the
                // archive's srv content and "client" installs its client content, and success
                // returns 0.
                Assert.Equal(0, csbehereupd.Program.Main(new[] { "service", Path.Combine(install, "srv"), "client", Path.Combine(install, "client") }));
                Assert.Equal("srv", File.ReadAllText(Path.Combine(install, "srv", "bin", "csbeheresrv.exe")));
                Assert.Equal("client", File.ReadAllText(Path.Combine(install, "client", "Csbehere.exe")));
                Assert.True(File.Exists(Path.Combine(install, "srv", "old.txt")));

                // The archive has no web part, so UpdateWebApp throws, and Main reports the same
                // case by returning 1.
                var ex = Assert.Throws<InvalidOperationException>(() => csbehereupd.BinariesUpdater.UpdateWebApp(Path.Combine(install, "web"), new StringWriter()));
                Assert.Equal("Web binaries not found", ex.Message);
                Assert.Equal(1, csbehereupd.Program.Main(new[] { "web", Path.Combine(install, "web") }));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void UpdateDBUnderItsLockCreatesAnEmptyDatabaseAndKeepsAnUpToDateOne()
        {
            string name = "csbehere_upd_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // Creates the database from template0 with UTF8 encoding and the C.UTF-8 locale.
            DatabaseFixture.Execute("postgres", "CREATE DATABASE " + name + " TEMPLATE template0 ENCODING 'UTF8' LOCALE 'C.UTF-8'");
            string cs = "data source=127.0.0.1;initial catalog=" + name + ";integrated security=True";
            try
            {
                var log = new StringWriter();
                // On the empty database the first update runs schema.sql and stores
                // REQUIRED_VERSION as dbversion.
                using (new DBLock(cs))
                    DBUpdater.UpdateDB(cs, log);
                Assert.Contains("running schema.sql", log.ToString());
                Assert.Equal(VersionConstants.REQUIRED_VERSION, Convert.ToInt32(Scalar(cs, "select dbversion from dbo.csbehereglobals")));

                log = new StringWriter();
                Task second;
                using (new DBLock(cs))
                {
                    // A second lock on another task must block while the first is held. It gets
                    // 500 ms to prove that, then completes within ten seconds after the first lock
                    // is disposed.
                    second = Task.Run(() => new DBLock(cs).Dispose());
                    Assert.False(second.Wait(500));
                    DBUpdater.UpdateDB(cs, log);
                }
                Assert.True(second.Wait(10000));
                // The second run only reports the database as up to date and keeps a single
                // globals row.
                Assert.Equal("database is up to date", log.ToString().Trim());
                Assert.Equal(1, Convert.ToInt32(Scalar(cs, "select count(*) from dbo.csbehereglobals")));

                // A version one below the required one makes UpdateDB throw, even with a null log.
                Scalar(cs, "update dbo.csbehereglobals set dbversion = dbversion - 1");
                Assert.Throws<InvalidOperationException>(() => DBUpdater.UpdateDB(cs, null));
            }
            finally
            {
                // Clearing Npgsql's pools releases idle connections before the drop. WITH (FORCE)
                // ends any that remain.
                Npgsql.NpgsqlConnection.ClearAllPools();
                DatabaseFixture.Execute("postgres", "DROP DATABASE IF EXISTS " + name + " WITH (FORCE)");
            }
        }

        [Fact]
        public void SaltAndHashAsTheInstallerWritesThemLetThePersonLogIn()
        {
            // Hashes salt plus password with SHA-256 as the installer does. The check is
            // case-sensitive, and two generated salts differ.
            string salt = StringUtils.GenerateSalt();
            var admin = new CSBeHereEFModel.person { passwordsalt = salt, passwordhash = StringUtils.GetSha256HashDataAsBytes(salt + "Heslo1") };
            Assert.True(admin.IsPasswordValid("Heslo1"));
            Assert.False(admin.IsPasswordValid("heslo1"));
            Assert.NotEqual(salt, StringUtils.GenerateSalt());
        }

        /// <summary>
        /// Opens a fresh connection for each query and returns the first column of the first row.
        /// </summary>
        static object Scalar(string connectionString, string sql)
        {
            using (var connection = SqlStandInFactory.Instance.CreateConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
