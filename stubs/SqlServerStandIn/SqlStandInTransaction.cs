// Stands in for SQL Server: a transaction of the stand-in connection, carried out by Npgsql.
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class SqlStandInTransaction : DbTransaction
    {
        private readonly SqlStandInConnection _connection;

        internal SqlStandInTransaction(SqlStandInConnection connection, NpgsqlTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal NpgsqlTransaction Inner { get; }

        protected override DbConnection DbConnection => Inner.Connection == null ? null : _connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
