using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.DependencyResolution;

namespace brironex
{
    static class DBUtils
    {
        /// <summary>
        /// Backs the database up into a new file named after the database and the time; a file
        /// name without a folder lands in the database server's default backup folder. The
        /// connection comes from EF's provider for System.Data.SqlClient (App.config).
        /// </summary>
        public static void BackupDB(string connectionstring, out string backup, out string info)
        {
            using (var connection = DbConfiguration.DependencyResolver.GetService<DbProviderFactory>("System.Data.SqlClient").CreateConnection())
            {
                connection.ConnectionString = connectionstring;
                connection.Open();
                backup = $"{connection.Database}_{DateTime.Now:yyyyMMdd_HHmmss}.bak";
                using (var command = connection.CreateCommand())
                {
                    command.CommandTimeout = 0;
                    command.CommandText = "backup database [" + connection.Database.Replace("]", "]]") + "] to disk = @p0 with init";
                    var file = command.CreateParameter();
                    file.ParameterName = "@p0";
                    file.Value = backup;
                    command.Parameters.Add(file);
                    command.ExecuteNonQuery();
                }
                info = $"Databáze {connection.Database} zálohována do souboru {backup}.";
            }
        }

        /// <summary>
        /// Replaces the database by backup set position of the file. The database must be idle:
        /// DbRestorer stops the service first.
        /// </summary>
        public static void RestoreDB(string connectionstring, string backup, int position)
        {
            using (var connection = DbConfiguration.DependencyResolver.GetService<DbProviderFactory>("System.Data.SqlClient").CreateConnection())
            {
                connection.ConnectionString = connectionstring;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandTimeout = 0;
                    command.CommandText = "restore database [" + connection.Database.Replace("]", "]]") + "] from disk = @p0 with file = @p1, replace";
                    var file = command.CreateParameter();
                    file.ParameterName = "@p0";
                    file.Value = backup;
                    command.Parameters.Add(file);
                    var set = command.CreateParameter();
                    set.ParameterName = "@p1";
                    set.Value = position;
                    command.Parameters.Add(set);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
