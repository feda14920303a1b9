/*
 * Administers a local or remote SQL Server instance over connections that use the current Windows
 * account. It runs statements and reads rows, restores a backup with its files moved to new
 * locations, and writes instance registry settings. It also manages logins, database users and
 * roles, enables TCP and restarts the service. Each public call opens its own connection through
 * Open and disposes it before returning, so calls share no connection state. Command numbers its
 * values @p0, @p1, … in argument order. The login and user statements pass names through quotename
 * on the server and then run the built text with exec.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;

namespace Library
{
    /// <summary>
    /// SQL Server administration with Windows authentication; names in DDL are quoted by the
    /// server (quotename) from parameters.
    /// </summary>
    public static class CSSqlServer
    {
        /// <summary>
        /// The caller owns the returned open connection and must dispose it; with no database
        /// given, it connects to master.
        /// </summary>
        static SqlConnection Open(string server, string database = "master")
        {
            // IntegratedSecurity means the server sees the Windows account running this process,
            // so every operation here needs that account's server rights.
            var connection = new SqlConnection(new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = database, IntegratedSecurity = true }.ConnectionString);
            connection.Open();
            return connection;
        }

        static SqlCommand Command(string sql, params object[] values)
        {
            // A CommandTimeout of 0 makes ADO.NET wait without limit, so long restores are not cut
            // off by the default 30-second timeout.
            var command = new SqlCommand(sql) { CommandTimeout = 0 };
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("p" + i, values[i]);
            return command;
        }

        /// <summary>
        /// Unlike SqlQuery, this connects to the named database, so unqualified names in sql
        /// resolve there. Both the connection and the command are disposed afterwards.
        /// </summary>
        static void Run(string server, string database, string sql, params object[] values)
        {
            using (var connection = Open(server, database))
            using (var command = Command(sql, values))
            {
                command.Connection = connection;
                command.ExecuteNonQuery();
            }
        }

        public static void SqlQuery(string sql, string server) => SqlQuery(new SqlCommand(sql), server);

        /// <summary>
        /// The connection is always to master. The command is not disposed here, so it stays with
        /// the caller, and its Connection is overwritten with the new one.
        /// </summary>
        public static void SqlQuery(SqlCommand command, string server)
        {
            using (var connection = Open(server))
            {
                command.Connection = connection;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The object returned is an object[][] (see below), which every caller here casts back.
        /// </summary>
        public static object SqlDataQuery(string sql, string server) => SqlDataQuery(new SqlCommand(sql), server);

        /// <summary>
        /// The rows of the result, each an object[] of its values.
        /// </summary>
        public static object SqlDataQuery(SqlCommand command, string server)
        {
            var rows = new List<object[]>();
            using (var connection = Open(server))
            {
                command.Connection = connection;
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        // GetValues copies the row's columns in select order into the array, with
                        // DBNull.Value for SQL nulls.
                        reader.GetValues(row);
                        rows.Add(row);
                    }
            }
            // An empty result gives an empty array, not null.
            return rows.ToArray();
        }

        public static bool IsConnectedViaSharedMemory(string server)
        {
            // @@spid is the session of the connection SqlDataQuery has just opened, so the row
            // describes that very connection.
            var rows = (object[][])SqlDataQuery("select net_transport from sys.dm_exec_connections where session_id = @@spid", server);
            // Only a local shared-memory connection gives true; TCP or named pipes give false.
            return (string)rows[0][0] == "Shared memory";
        }

        /// <summary>
        /// Restores the database, replacing it, with its files moved into the server's default data
        /// and log folders.
        /// </summary>
        public static void RestoreDatabaseFromBak(string server, string database, string bakFile)
        {
            // restore filelistonly returns one row per file in the backup: column 0 is the logical
            // name, column 1 the physical path, and column 2 the type ('L' for a log file).
            var files = (object[][])SqlDataQuery(Command("restore filelistonly from disk = @p0", bakFile), server);
            var folders = (object[][])SqlDataQuery("select cast(serverproperty('InstanceDefaultDataPath') as nvarchar(260)), cast(serverproperty('InstanceDefaultLogPath') as nvarchar(260))", server);
            // The database name and bakFile take @p0 and @p1, so the move parameters start at @p2.
            var values = new List<object> { database, bakFile };
            string moves = "";
            foreach (var file in files)
            {
                // Log files go to the default log folder (column 1 of folders), and every other
                // file type goes to the default data folder (column 0).
                string folder = (string)folders[0][(string)file[2] == "L" ? 1 : 0];
                // Each file adds two parameters, for example the first file gives ", move @p2 to
                // @p3" and the second ", move @p4 to @p5".
                moves += $", move @p{values.Count} to @p{values.Count + 1}";
                values.Add(file[0]);
                // The new path is the folder plus the database name, "_" and the old file name:
                // database Shop and file C:\old\Data.mdf give <data folder>\Shop_Data.mdf.
                values.Add(Path.Combine(folder, database + "_" + Path.GetFileName((string)file[1])));
            }
            // "with replace" overwrites any existing database of that name.
            SqlQuery(Command("restore database @p0 from disk = @p1 with replace" + moves, values.ToArray()), server);
        }

        /// <summary>
        /// The server's default backup folder, where a backup named without a folder goes.
        /// </summary>
        public static void SetBackupPath(string server, string database, string folder)
        {
            // The folder is created on the machine running this code, which is the server's disk
            // only when the server is local.
            Directory.CreateDirectory(folder);
            // xp_instance_regwrite redirects this key to the registry hive of the instance the
            // connection is on.
            SqlQuery(Command("exec xp_instance_regwrite N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer', N'BackupDirectory', REG_SZ, @p0", folder), server);
        }

        public static bool ExistSqlUserLogin(string server, string login)
        {
            // sys.server_principals also lists server roles, so a role with that name also gives
            // true.
            return ((object[][])SqlDataQuery(Command("select 1 from sys.server_principals where name = @p0", login), server)).Length > 0;
        }

        /// <summary>
        /// Creates the SQL login, or sets the password of an existing one.
        /// </summary>
        public static void AddSqlUserLogin(string server, string database, string name, string password, bool exists)
        {
            // quotename(@p1, '''') turns the password into a string literal with its single quotes
            // doubled. check_policy = off skips the Windows password policy. The alter form leaves
            // the default database unchanged.
            Run(server, "master", exists
                ? "declare @s nvarchar(max) = N'alter login ' + quotename(@p0) + N' with password = ' + quotename(@p1, '''') + N', check_policy = off'; exec(@s)"
                : "declare @s nvarchar(max) = N'create login ' + quotename(@p0) + N' with password = ' + quotename(@p1, '''') + N', default_database = ' + quotename(@p2) + N', check_policy = off'; exec(@s)",
                name, password, database);
        }

        public static bool ExistSqlUser(string server, string database, string user)
        {
            // sys.database_principals is per database, so the query must run inside the target
            // database.
            using (var connection = Open(server, database))
            using (var command = Command("select count(*) from sys.database_principals where name = @p0", user))
            {
                command.Connection = connection;
                return (int)command.ExecuteScalar() > 0;
            }
        }

        public static void PairSqlUserWithLogin(string server, string database, string user, string login)
        {
            // alter user ... with login maps the existing user to that login's SID, and the user
            // keeps its name and permissions.
            Run(server, database, "declare @s nvarchar(max) = N'alter user ' + quotename(@p0) + N' with login = ' + quotename(@p1); exec(@s)", user, login);
        }

        public static void CreateSqlUser(string server, string database, string user, string login)
        {
            Run(server, database, "declare @s nvarchar(max) = N'create user ' + quotename(@p0) + N' for login ' + quotename(@p1); exec(@s)", user, login);
        }

        public static void AddRolesToSqlUser(string server, string database, string user, string[] roles)
        {
            // sp_addrolemember takes the role first and the member second. Each role is added on
            // its own new connection.
            foreach (var role in roles)
                Run(server, database, "exec sp_addrolemember @p0, @p1", role, user);
        }

        public static void AddRoleToSqlLogin(string server, string database, string login, string[] roles)
        {
            // sp_addsrvrolemember takes the login first and the role second, and server roles are
            // set through master.
            foreach (var role in roles)
                Run(server, "master", "exec sp_addsrvrolemember @p0, @p1", login, role);
        }

        /// <summary>
        /// Mixed (SQL Server and Windows) authentication, in force after a restart.
        /// </summary>
        public static void SetAuthenticationMode(string server)
        {
            // The running service keeps its current login mode until it is restarted.
            SqlQuery("exec xp_instance_regwrite N'HKEY_LOCAL_MACHINE', N'Software\\Microsoft\\MSSQLServer\\MSSQLServer', N'LoginMode', REG_DWORD, 2", server);
        }

        /// <summary>
        /// Enables the instance's TCP/IP protocol (SQL Server's WMI provider, in force after a
        /// restart) and lets its program through the firewall.
        /// </summary>
        public static void EnableTcpAndUpdateFirewall(string instance)
        {
            // This picks the newest ComputerManagementNN WMI namespace by sorting on length, then
            // on name: ComputerManagement10, ComputerManagement14 and ComputerManagement9 give
            // ComputerManagement14. Last throws when no such namespace exists.
            string ns = new ManagementClass(@"root\Microsoft\SqlServer", "__NAMESPACE", null).GetInstances().Cast<ManagementObject>()
                .Select(n => (string)n["Name"]).Where(n => n.StartsWith("ComputerManagement")).OrderBy(n => n.Length).ThenBy(n => n).Last();
            // The default instance's WMI name is MSSQLSERVER. Each matching Tcp protocol object is
            // enabled.
            using (var searcher = new ManagementObjectSearcher(@"root\Microsoft\SqlServer\" + ns, $"select * from ServerNetworkProtocol where ProtocolName = 'Tcp' and InstanceName = '{instance}'"))
                foreach (ManagementObject protocol in searcher.Get())
                    protocol.InvokeMethod("SetEnable", null);
            // A named instance runs as service MSSQL$<name>, for example SQLEXPRESS runs as
            // MSSQL$SQLEXPRESS.
            string service = instance == "MSSQLSERVER" ? instance : "MSSQL$" + instance;
            using (var win32service = new ManagementObject($"Win32_Service.Name='{service}'"))
            {
                string path = (string)win32service["PathName"];
                // PathName holds a command line. A quoted path is taken between its first pair of
                // quotes, so "C:\Program Files\X\sqlservr.exe" -sA gives C:\Program
                // Files\X\sqlservr.exe. An unquoted one is cut at the first space.
                string exe = path.StartsWith("\"") ? path.Substring(1, path.IndexOf('"', 1) - 1) : path.Split(' ')[0];
                CSWinFirewall.AddTCPInRule("SQL Server " + instance, "", exe, "");
            }
        }

        /// <summary>
        /// Restarts the instance's service (and the services that depend on it).
        /// </summary>
        public static void RestartServer(string server)
        {
            // @@servicename gives MSSQLSERVER for the default instance, or else the instance name.
            // The query's connection is closed before the service is stopped.
            string instance = (string)((object[][])SqlDataQuery("select @@servicename", server))[0][0];
            using (var sc = new ServiceController(instance == "MSSQLSERVER" ? instance : "MSSQL$" + instance))
            {
                // ServiceController.Stop also stops services that depend on this one. Start below
                // starts this service alone.
                sc.Stop();
                // WaitForStatus throws a TimeoutException if the status is not reached within two
                // minutes.
                sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(2));
                sc.Start();
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(2));
            }
        }

        /// <summary>
        /// A Windows login for the account (the service's), with the rights a backup and restore
        /// of the database need.
        /// </summary>
        public static void SetupWinLoginInSqlForBackup(string server, string database, string account)
        {
            // The login is created only when suser_id finds none, but the dbcreator role is added
            // in both cases.
            Run(server, "master", "if suser_id(@p0) is null begin declare @s nvarchar(max) = N'create login ' + quotename(@p0) + N' from windows'; exec(@s) end; exec sp_addsrvrolemember @p0, 'dbcreator'", account);
            // The database user gets the same name as the Windows login.
            if (!ExistSqlUser(server, database, account))
                CreateSqlUser(server, database, account, account);
            AddRolesToSqlUser(server, database, account, new[] { "db_owner" });
        }
    }
}
