// Stands in for SQL Server: a command of the stand-in connection. Text written by the
// program (raw T-SQL) is adapted to PostgreSQL by TSql; text made by the EF6 provider is
// PostgreSQL already. Stored procedure calls (EF function imports) call the PostgreSQL
// FUNCTION or PROCEDURE dbo.<name> and read its OUT parameters from the row it returns.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class SqlStandInCommand : DbCommand, ICloneable
    {
        private static readonly ConcurrentDictionary<string, ProcSignature> Signatures = new ConcurrentDictionary<string, ProcSignature>();

        private SqlStandInConnection _connection;
        private SqlStandInTransaction _transaction;
        private SqlStandInParameterCollection _parameters = new SqlStandInParameterCollection();
        private NpgsqlCommand _running;

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>The text is PostgreSQL made by the provider, not T-SQL.</summary>
        internal bool Generated { get; set; }

        /// <summary>Schema and name of the stored procedure this command calls, or null.</summary>
        internal string[] Procedure { get; set; }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set => _connection = (SqlStandInConnection)value;
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set => _transaction = (SqlStandInTransaction)value;
        }

        internal SqlStandInConnection StandInConnection => _connection ?? throw new InvalidOperationException("The command has no connection.");

        public object Clone()
        {
            var clone = (SqlStandInCommand)MemberwiseClone();
            clone._parameters = new SqlStandInParameterCollection();
            foreach (var p in _parameters.Items)
                clone._parameters.Add(p is ICloneable c ? c.Clone() : p);
            clone._running = null;
            return clone;
        }

        public override void Cancel() => _running?.Cancel();

        /// <summary>
        /// Does nothing here, whereas SqlCommand prepares the statement on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqlStandInParameter();

        public override int ExecuteNonQuery()
        {
            // Procedure calls and special text give -1 here, not the count of rows affected that
            // SqlCommand returns.
            if (Procedure != null || !Generated && TSql.IsSpecial(CommandText))
            {
                using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
                    while (reader.NextResult()) { }
                return -1;
            }
            using (var cmd = NpgsqlCommandFor(Generated ? CommandText : TSql.Adapt(this)))
                return Run(() => cmd.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // SequentialAccess is cleared rather than honoured as SqlCommand does, since the
            // reader buffers whole rows anyway.
            behavior &= ~CommandBehavior.SequentialAccess;
            if (Procedure != null)
                return ExecuteProcedure(behavior);
            if (!Generated && TSql.IsSpecial(CommandText))
                return TSql.ExecuteSpecial(this);
            var cmd = NpgsqlCommandFor(Generated ? CommandText : TSql.Adapt(this));
            return Run(() => new SqlStandInDataReader(cmd.ExecuteReader(behavior)));
        }

        internal NpgsqlCommand NpgsqlCommandFor(string text, bool withParameters = true)
        {
            var cmd = new NpgsqlCommand(text, StandInConnection.Inner, _transaction?.Inner) { CommandTimeout = CommandTimeout };
            if (withParameters)
                foreach (var p in _parameters.Items.Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput))
                    cmd.Parameters.Add(SqlStandInParameter.ToNpgsql(p));
            _running = cmd;
            return cmd;
        }

        internal T Run<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch (PostgresException e)
            {
                throw SqlErrors.ToSqlException(e, StandInConnection.DataSource);
            }
        }

        private DbDataReader ExecuteProcedure(CommandBehavior behavior)
        {
            var all = _parameters.Items.ToList();
            var outputs = all.Where(p => p.Direction != ParameterDirection.Input).ToList();
            var signature = Signature();
            var args = new List<string>();
            for (int i = 0; i < signature.Modes.Length; i++)
            {
                char mode = signature.Modes[i];
                if (mode == 't' || mode == 'o' && signature.Kind != 'p')
                    continue;
                var p = all.FirstOrDefault(x => string.Equals(SqlStandInParameter.TrimName(x.ParameterName), signature.Names[i], StringComparison.OrdinalIgnoreCase))
                    ?? (i < all.Count ? all[i] : null);
                args.Add(mode == 'o' || p == null || p.Direction == ParameterDirection.Output ? "NULL" : "@" + SqlStandInParameter.TrimName(p.ParameterName));
            }
            string name = "\"" + Procedure[0] + "\".\"" + Procedure[1] + "\"(" + string.Join(", ", args) + ")";
            var cmd = NpgsqlCommandFor((signature.Kind == 'p' ? "CALL " : "SELECT * FROM ") + name);
            var reader = Run(() => new SqlStandInDataReader(cmd.ExecuteReader(behavior)));
            if (outputs.Count == 0)
                return reader;
            // Reading the first row for output values and then draining the rest leaves the
            // returned reader with no rows of this result to read, unlike SqlCommand, where a
            // procedure's rows stay readable.
            bool row = reader.Read();
            for (int i = 0; i < outputs.Count; i++)
            {
                int ordinal = -1;
                for (int o = 0; o < reader.FieldCount && ordinal < 0; o++)
                    if (string.Equals(reader.GetName(o), SqlStandInParameter.TrimName(outputs[i].ParameterName), StringComparison.OrdinalIgnoreCase))
                        ordinal = o;
                if (ordinal < 0 && outputs.Count == reader.FieldCount)
                    ordinal = i;
                object value = row && ordinal >= 0 ? reader.GetValue(ordinal) : DBNull.Value;
                outputs[i].Value = OutputValue(outputs[i], value);
            }
            while (reader.Read()) { }
            return reader;
        }

        private static object OutputValue(DbParameter p, object value)
        {
            if (value is DBNull || !(p is SqlStandInParameter own) || own.ValueType == null || !(value is IConvertible) || own.ValueType == value.GetType())
                return value;
            return Convert.ChangeType(value, own.ValueType, System.Globalization.CultureInfo.InvariantCulture);
        }

        private sealed class ProcSignature
        {
            public char Kind;
            public string[] Names;
            public char[] Modes;
        }

        /// <summary>Kind (f function, p procedure), argument names and modes of the called routine.</summary>
        private ProcSignature Signature()
        {
            string key = StandInConnection.NpgsqlConnectionString + "|" + Procedure[0] + "." + Procedure[1];
            if (Signatures.TryGetValue(key, out var signature))
                return signature;
            using (var cmd = new NpgsqlCommand(
                "SELECT p.prokind, coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], '{}'), p.pronargs FROM pg_catalog.pg_proc p " +
                "JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace WHERE n.nspname = @s AND p.proname = @n LIMIT 1",
                StandInConnection.Inner, _transaction?.Inner))
            {
                cmd.Parameters.AddWithValue("s", Procedure[0]);
                cmd.Parameters.AddWithValue("n", Procedure[1]);
                using (var r = Run(() => cmd.ExecuteReader()))
                {
                    if (!r.Read())
                        throw SqlErrors.Create(2812, "Could not find stored procedure '" + Procedure[0] + "." + Procedure[1] + "'.", StandInConnection.DataSource, Procedure[1], null);
                    var names = (string[])r.GetValue(1);
                    var modes = ((string[])r.GetValue(2)).Select(m => m[0]).ToArray();
                    if (modes.Length == 0)
                        modes = Enumerable.Repeat('i', r.GetInt16(3)).ToArray();
                    signature = new ProcSignature
                    {
                        Kind = r.GetChar(0),
                        Modes = modes,
                        Names = Enumerable.Range(0, modes.Length).Select(i => i < names.Length ? names[i] : "").ToArray()
                    };
                }
            }
            return Signatures[key] = signature;
        }
    }
}
