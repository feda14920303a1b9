/*
 * Gives the database tests one fresh PostgreSQL database per run, shared by the whole "Database"
 * collection. The constructor creates the database, runs the scripts in a fixed order, and only
 * then sets CsbehereDbContext's connection string, so contexts made afterwards use it. Execute
 * opens one unpooled connection per call for plain SQL. StartSmtp rewrites the smtp settings row
 * in that database. Dispose clears Npgsql's pools and drops the database.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CSBeHereEFModel;
using Npgsql;
using OutsideHosts;
using Xunit;

namespace CSBeHere.Tests.Database
{
    /// <summary>
    /// A fresh database for the test run, made from 006's sql/*.sql (FirstFiles in their order, then
    /// the others) on the PostgreSQL server that .ci/run starts (SQLSTANDIN_HOST, SQLSTANDIN_PORT,
    /// SQLSTANDIN_USER, SQLSTANDIN_PASSWORD); CsbehereDbContext's default connection points at it,
    /// and it is dropped at the end.
    /// </summary>
    public class DatabaseFixture : IDisposable
    {
        /// <summary>
        /// Holds only lower-case letters, digits and underscores, so it can be spliced into CREATE
        /// and DROP without quoting.
        /// </summary>
        readonly string _name = "csbehere_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public DatabaseFixture()
        {
            // PostgreSQL lets a database's encoding and locale differ from the server default only
            // when it is copied from template0.
            Execute("postgres", "CREATE DATABASE " + _name + " TEMPLATE template0 ENCODING 'UTF8' LOCALE_PROVIDER icu ICU_LOCALE 'cs-CZ' LOCALE 'C.UTF-8'");
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sql");
            // Files are ordered by Order first, then ordinally by full path among files of the
            // same rank.
            foreach (var file in Directory.GetFiles(dir, "*.sql").OrderBy(f => Order(Path.GetFileName(f))).ThenBy(f => f, StringComparer.Ordinal))
                Execute(_name, File.ReadAllText(file));
            CsbehereDbContext.SqlConnectionString = "data source=127.0.0.1;initial catalog=" + _name + ";integrated security=True";
        }

        static readonly string[] FirstFiles = { "schema.sql", "procedures.sql", "access.sql", "presence.sql", "housekeeping.sql" };

        /// <summary>
        /// Returns a file's index in FirstFiles, so "access.sql" gets 2, and every other file gets
        /// 5, after all of them.
        /// </summary>
        static int Order(string file) => Array.IndexOf(FirstFiles, file) is var i && i >= 0 ? i : FirstFiles.Length;

        internal static void Execute(string database, string sql)
        {
            // Missing variables fall back to a local server and the postgres user, and the
            // password is then null. Pooling is off so each call closes its connection for real.
            var builder = new NpgsqlConnectionStringBuilder
            {
                Host = Environment.GetEnvironmentVariable("SQLSTANDIN_HOST") ?? "127.0.0.1",
                Port = int.Parse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "5432"),
                Username = Environment.GetEnvironmentVariable("SQLSTANDIN_USER") ?? "postgres",
                Password = Environment.GetEnvironmentVariable("SQLSTANDIN_PASSWORD"),
                Database = database,
                Pooling = false
            };
            using (var conn = new NpgsqlConnection(builder.ConnectionString))
            {
                conn.Open();
                // The whole script goes as one command text, so it runs statement after statement
                // on the one connection.
                using (var cmd = new NpgsqlCommand(sql, conn))
                    cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The SMTP stand-in started on a free port, with the database's smtp setting pointing at it.
        /// </summary>
        internal static SmtpStandIn StartSmtp()
        {
            var smtp = new SmtpStandIn();
            int port;
            // Binding port 0 lets the system pick a free loopback port. The socket is closed
            // before Start takes the same number.
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            smtp.Start(port);
            using (var ctx = new CsbehereDbContext())
            {
                // Reuses the one settings row or adds one. SingleOrDefault throws if the database
                // holds more than one row.
                var smtpsetting = ctx.smtpsettings.SingleOrDefault() ?? ctx.smtpsettings.Add(new smtpsetting { fromaddress = "csbehere@example.cz", fromname = "CSBeHere" });
                (smtpsetting.host, smtpsetting.port, smtpsetting.enablessl, smtpsetting.username) = ("127.0.0.1", port, false, null);
                ctx.SaveChanges();
            }
            return smtp;
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            // FORCE ends any sessions still open on the database, so the drop does not fail on a
            // lingering connection.
            Execute("postgres", "DROP DATABASE IF EXISTS " + _name + " WITH (FORCE)");
        }
    }

    /// <summary>
    /// Ties the fixture to [Collection("Database")]: xUnit makes one fixture for all of the
    /// collection's tests and disposes it after the last one.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }
}
