// Stands in for SQL Server: a connection that takes a SQL Server connection string and opens
// an Npgsql connection to PostgreSQL on this machine.
//   Data Source    host[,port] or host\instance: the host is always SQLSTANDIN_HOST (default
//                  127.0.0.1); the port is the one after the comma, else SQLSTANDIN_PORT, else 5432
//   Initial Catalog  database
//   User ID, Password  user and password
//   Integrated Security  user SQLSTANDIN_USER (default postgres), password SQLSTANDIN_PASSWORD
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Npgsql;

namespace SqlServerStandIn
{
    /// <summary>
    /// Hands its work to one NpgsqlConnection made on first use, whose connection string is built
    /// from the SQL Server one then and again whenever ConnectionString is set.
    /// </summary>
    public sealed class SqlStandInConnection : DbConnection
    {
        private string _connectionString = "";
        private SqlConnectionStringBuilder _sqlBuilder = new SqlConnectionStringBuilder();
        private NpgsqlConnection _inner;

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _sqlBuilder = new SqlConnectionStringBuilder(value ?? "");
                _connectionString = value ?? "";
                if (_inner != null)
                    _inner.ConnectionString = ToNpgsql(_sqlBuilder);
            }
        }

        internal NpgsqlConnection Inner
        {
            get
            {
                if (_inner == null)
                {
                    _inner = new NpgsqlConnection(ToNpgsql(_sqlBuilder));
                    _inner.StateChange += (s, e) => OnStateChange(e);
                }
                return _inner;
            }
        }

        public override string Database => _inner != null && _inner.State == ConnectionState.Open ? _inner.Database : _sqlBuilder.InitialCatalog;

        public override string DataSource => _sqlBuilder.DataSource;

        /// <summary>
        /// Gives the PostgreSQL server's version string, not a SQL Server version.
        /// </summary>
        public override string ServerVersion => Inner.ServerVersion;

        public override ConnectionState State => _inner?.State ?? ConnectionState.Closed;

        public override int ConnectionTimeout => _sqlBuilder.ConnectTimeout;

        protected override DbProviderFactory DbProviderFactory => SqlStandInFactory.Instance;

        public override void Open()
        {
            try
            {
                Inner.Open();
            }
            catch (PostgresException e)
            {
                throw SqlErrors.ToSqlException(e, DataSource);
            }
        }

        public override void Close() => _inner?.Close();

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void EnlistTransaction(System.Transactions.Transaction transaction) => Inner.EnlistTransaction(transaction);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlStandInTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand() => new SqlStandInCommand { Connection = this };

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner?.Dispose();
            base.Dispose(disposing);
        }

        internal string NpgsqlConnectionString => ToNpgsql(_sqlBuilder);

        private static string ToNpgsql(SqlConnectionStringBuilder sql)
        {
            // A Connect Timeout of 0, which SqlConnection takes as no limit, becomes 1 second
            // here, and values above 1024 are cut to 1024.
            var npg = new NpgsqlConnectionStringBuilder
            {
                Host = Environment.GetEnvironmentVariable("SQLSTANDIN_HOST") ?? "127.0.0.1",
                Port = 5432,
                Database = sql.InitialCatalog,
                Pooling = sql.Pooling,
                Timeout = Math.Min(Math.Max(sql.ConnectTimeout, 1), 1024),
                ApplicationName = sql.ApplicationName
            };
            if (int.TryParse(Environment.GetEnvironmentVariable("SQLSTANDIN_PORT"), out int envPort))
                npg.Port = envPort;
            string dataSource = sql.DataSource ?? "";
            int comma = dataSource.LastIndexOf(',');
            if (comma >= 0 && int.TryParse(dataSource.Substring(comma + 1).Trim(), out int port))
                npg.Port = port;
            if (sql.MaxPoolSize > 0)
                npg.MaxPoolSize = sql.MaxPoolSize;
            npg.MinPoolSize = Math.Min(sql.MinPoolSize, npg.MaxPoolSize);
            if (sql.IntegratedSecurity)
            {
                npg.Username = Environment.GetEnvironmentVariable("SQLSTANDIN_USER") ?? "postgres";
                npg.Password = Environment.GetEnvironmentVariable("SQLSTANDIN_PASSWORD");
            }
            else
            {
                npg.Username = sql.UserID;
                npg.Password = sql.Password;
            }
            return npg.ConnectionString;
        }
    }
}
