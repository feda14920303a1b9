/*
 * Creates the schema of an empty database from embedded sql scripts, then requires
 * csbehereglobals.dbversion to equal the required version. Open, Execute and Command are shared
 * with the lock class, which keeps its own connection. Command binds the given values to @p0, @p1
 * and so on in the order given.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.IO;
using Csbehere.commoncs;

namespace csbehereupd
{
    /// <summary>
    /// Brings a database to VersionConstants.REQUIRED_VERSION, kept in csbehereglobals.dbversion. An
    /// empty database gets the schema of 006 (its sql scripts, embedded here). The connection comes
    /// from EF's provider for System.Data.SqlClient (App.config).
    /// </summary>
    public static class DBUpdater
    {
        /// <summary>
        /// Run in this order on one connection, each script's whole text sent as a single command.
        /// </summary>
        static readonly string[] SchemaScripts = { "schema.sql", "procedures.sql", "access.sql", "presence.sql", "housekeeping.sql", "quartz.sql" };

        /// <summary>
        /// Throws when the database holds another version: there are no steps from one version to
        /// the next.
        /// </summary>
        public static void UpdateDB(string connectionString, TextWriter log)
        {
            using (var connection = Open(connectionString))
            {
                // A database without the dbo.csbehereglobals table counts as empty; one that has
                // it skips every script.
                if (Convert.ToInt32(Scalar(connection, "select count(*) from information_schema.tables where table_schema = 'dbo' and table_name = 'csbehereglobals'")) == 0)
                {
                    foreach (var script in SchemaScripts)
                    {
                        log?.WriteLine("running " + script);
                        // Resource names are "sql/" plus the file name; for a missing resource
                        // GetManifestResourceStream returns null and the StreamReader constructor
                        // throws.
                        using (var reader = new StreamReader(typeof(DBUpdater).Assembly.GetManifestResourceStream("sql/" + script)))
                            Execute(connection, reader.ReadToEnd());
                    }
                }
                // Read after the scripts, so a freshly created database gets its version from
                // them; with no row ExecuteScalar gives null and Convert.ToInt32 turns it into 0.
                object version = Scalar(connection, "select dbversion from dbo.csbehereglobals");
                if (Convert.ToInt32(version) != VersionConstants.REQUIRED_VERSION)
                {
                    throw new InvalidOperationException($"Database version {version} can't be updated to {VersionConstants.REQUIRED_VERSION}");
                }
                else
                {
                    log?.WriteLine("database is up to date");
                }
            }
        }

        internal static DbConnection Open(string connectionString)
        {
            // The factory comes from EF's dependency resolver; the connection is returned open and
            // the caller disposes it.
            var connection = DbConfiguration.DependencyResolver.GetService<DbProviderFactory>("System.Data.SqlClient").CreateConnection();
            connection.ConnectionString = connectionString;
            connection.Open();
            return connection;
        }

        internal static void Execute(DbConnection connection, string sql, params object[] values)
        {
            using (var command = Command(connection, sql, values))
                command.ExecuteNonQuery();
        }

        static object Scalar(DbConnection connection, string sql)
        {
            using (var command = Command(connection, sql))
                return command.ExecuteScalar();
        }

        static DbCommand Command(DbConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            // 0 means no timeout, so long scripts and an application lock waiting with
            // @LockTimeout = -1 are not cut off.
            command.CommandTimeout = 0;
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                var p = command.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i];
                command.Parameters.Add(p);
            }
            return command;
        }
    }
}
