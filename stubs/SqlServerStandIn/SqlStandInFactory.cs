// Stands in for SQL Server: the ADO.NET factory that EF6 uses for the invariant name
// System.Data.SqlClient (handed to EF6 by SqlStandInProviderServices). Its connections take SQL
// Server connection strings and work on PostgreSQL through Npgsql.
using System.Data.Common;
using System.Data.SqlClient;

namespace SqlServerStandIn
{
    public sealed class SqlStandInFactory : DbProviderFactory
    {
        public static readonly SqlStandInFactory Instance = new SqlStandInFactory();

        public override DbConnection CreateConnection() => new SqlStandInConnection();

        public override DbCommand CreateCommand() => new SqlStandInCommand();

        public override DbParameter CreateParameter() => new SqlStandInParameter();

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new SqlConnectionStringBuilder();
    }
}
