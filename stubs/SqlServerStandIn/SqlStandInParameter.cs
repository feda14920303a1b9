// Stands in for SQL Server: parameters of the stand-in commands. Values are passed to Npgsql
// as SqlClient would send them (enums as their underlying number, unsigned numbers widened).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    public sealed class SqlStandInParameter : DbParameter, ICloneable
    {
        private DbType? _dbType;

        public override DbType DbType
        {
            get => _dbType ?? DbType.String;
            set => _dbType = value;
        }

        internal NpgsqlDbType? NpgsqlType { get; set; }

        /// <summary>The .NET type an output value is read as.</summary>
        internal Type ValueType { get; set; }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        private DbType? ExplicitDbType => _dbType;

        public override void ResetDbType() => _dbType = null;

        public object Clone() => MemberwiseClone();

        internal static NpgsqlParameter ToNpgsql(DbParameter p)
        {
            var np = new NpgsqlParameter { ParameterName = TrimName(p.ParameterName), Value = ToPgValue(p.Value) };
            if (p is SqlStandInParameter own)
            {
                if (own.NpgsqlType.HasValue)
                    np.NpgsqlDbType = own.NpgsqlType.Value;
                else if (own.ExplicitDbType is DbType type)
                    np.DbType = type;
            }
            else if (p.Value != null && !(p.Value is Enum))
                np.DbType = p.DbType == DbType.Byte ? DbType.Int16 : p.DbType;
            return np;
        }

        internal static string TrimName(string name) => (name ?? "").TrimStart('@', ':');

        internal static object ToPgValue(object value)
        {
            if (value == null)
                return DBNull.Value;
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            switch (value)
            {
                case byte b: return (short)b;
                case sbyte sb: return (short)sb;
                case ushort us: return (int)us;
                case uint ui: return (long)ui;
                case ulong ul: return (decimal)ul;
                case char c: return c.ToString();
                default: return value;
            }
        }
    }

    public sealed class SqlStandInParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _items = new List<DbParameter>();

        internal IEnumerable<DbParameter> Items => _items;

        public override int Count => _items.Count;
        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        public override int Add(object value)
        {
            _items.Add((DbParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values)
                Add(v);
        }

        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains((DbParameter)value);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((DbParameter)value);

        public override int IndexOf(string parameterName)
        {
            string name = SqlStandInParameter.TrimName(parameterName);
            return _items.FindIndex(p => string.Equals(SqlStandInParameter.TrimName(p.ParameterName), name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) => _items.Insert(index, (DbParameter)value);
        public override void Remove(object value) => _items.Remove((DbParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(IndexOf(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0)
                throw new IndexOutOfRangeException("No parameter " + parameterName);
            return _items[i];
        }

        protected override void SetParameter(int index, DbParameter value) => _items[index] = value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = value;
    }
}
