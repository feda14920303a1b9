// Stands in for SQL Server: the data reader of the stand-in commands. It reads the whole
// result from Npgsql at once, so that, as with SQL Server's MultipleActiveResultSets, other
// commands can run on the connection while this reader is open (EF's lazy loading does so).
// A column is read as the .NET type asked for where PostgreSQL's type differs (e.g. smallint
// asked for as byte, as SQL Server's tinyint is read).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace SqlServerStandIn
{
    /// <summary>
    /// Copies the result sets, with names, types and rows, out of the Npgsql reader in the
    /// constructor and disposes it, then serves Read, NextResult and the getters from those lists.
    /// </summary>
    internal sealed class SqlStandInDataReader : DbDataReader
    {
        private sealed class Result
        {
            public string[] Names;
            public Type[] Types;
            public string[] TypeNames;
            public readonly List<object[]> Rows = new List<object[]>();
        }

        private readonly List<Result> _results = new List<Result>();
        private readonly int _recordsAffected;
        private int _result;
        private int _row = -1;
        private bool _closed;

        public SqlStandInDataReader(DbDataReader inner)
        {
            using (inner)
            {
                do
                {
                    int n = inner.FieldCount;
                    if (n == 0 && _results.Count > 0)
                        continue;
                    var result = new Result { Names = new string[n], Types = new Type[n], TypeNames = new string[n] };
                    for (int i = 0; i < n; i++)
                    {
                        result.Names[i] = inner.GetName(i);
                        result.Types[i] = inner.GetFieldType(i);
                        result.TypeNames[i] = inner.GetDataTypeName(i);
                    }
                    while (inner.Read())
                    {
                        var values = new object[n];
                        inner.GetValues(values);
                        result.Rows.Add(values);
                    }
                    if (_results.Count == 1 && _results[0].Names.Length == 0)
                        _results.Clear();
                    _results.Add(result);
                }
                while (inner.NextResult());
                _recordsAffected = inner.RecordsAffected;
            }
        }

        private Result Current => _result < _results.Count ? _results[_result] : null;

        private object[] Row
        {
            get
            {
                var current = Current;
                if (current == null || _row < 0 || _row >= current.Rows.Count)
                    throw new InvalidOperationException("No row is current.");
                return current.Rows[_row];
            }
        }

        private T Get<T>(int ordinal)
        {
            object v = Row[ordinal];
            if (v is T t)
                return t;
            // A null column gives InvalidCastException here, where SqlDataReader's typed getters
            // throw SqlNullValueException.
            if (v is DBNull)
                throw new InvalidCastException("Column " + ordinal + " is null.");
            return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
        }

        public override bool Read()
        {
            var current = Current;
            if (current == null || _row >= current.Rows.Count)
                return false;
            return ++_row < current.Rows.Count;
        }

        public override bool NextResult()
        {
            _row = -1;
            return ++_result < _results.Count;
        }

        /// <summary>
        /// Close only sets a flag; rows can still be read afterwards, where SqlDataReader throws
        /// once closed.
        /// </summary>
        public override void Close() => _closed = true;

        public override int Depth => 0;
        public override int FieldCount => Current?.Names.Length ?? 0;
        public override bool HasRows => Current?.Rows.Count > 0;
        public override bool IsClosed => _closed;
        public override int RecordsAffected => _recordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override string GetName(int ordinal) => Current.Names[ordinal];
        public override Type GetFieldType(int ordinal) => Current.Types[ordinal];
        public override string GetDataTypeName(int ordinal) => Current.TypeNames[ordinal];
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetOrdinal(string name)
        {
            var names = Current.Names;
            int i = Array.IndexOf(names, name);
            if (i < 0)
                i = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (i < 0)
                throw new IndexOutOfRangeException(name);
            return i;
        }

        /// <summary>
        /// Only five schema columns are filled and AllowDBNull is always true, whereas
        /// SqlDataReader reports many more columns and the real nullability.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            var table = new DataTable("SchemaTable");
            table.Columns.Add("ColumnName", typeof(string));
            table.Columns.Add("ColumnOrdinal", typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            table.Columns.Add("DataTypeName", typeof(string));
            table.Columns.Add("AllowDBNull", typeof(bool));
            for (int i = 0; i < FieldCount; i++)
                table.Rows.Add(GetName(i), i, GetFieldType(i), GetDataTypeName(i), true);
            return table;
        }

        public override object GetValue(int ordinal) => Row[ordinal];

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }

        public override bool IsDBNull(int ordinal) => Row[ordinal] is DBNull;

        public override bool GetBoolean(int ordinal) => Get<bool>(ordinal);
        public override byte GetByte(int ordinal) => Get<byte>(ordinal);
        /// <summary>
        /// Gives the first character of a string column, and throws on an empty one, where
        /// SqlDataReader.GetChar throws NotSupportedException.
        /// </summary>
        public override char GetChar(int ordinal) => Get<string>(ordinal)[0];
        public override DateTime GetDateTime(int ordinal) => Get<DateTime>(ordinal);
        public override decimal GetDecimal(int ordinal) => Get<decimal>(ordinal);
        public override double GetDouble(int ordinal) => Get<double>(ordinal);
        public override float GetFloat(int ordinal) => Get<float>(ordinal);
        public override Guid GetGuid(int ordinal) => Get<Guid>(ordinal);
        public override short GetInt16(int ordinal) => Get<short>(ordinal);
        public override int GetInt32(int ordinal) => Get<int>(ordinal);
        public override long GetInt64(int ordinal) => Get<long>(ordinal);
        public override string GetString(int ordinal) => Get<string>(ordinal);
        public override T GetFieldValue<T>(int ordinal) => Get<T>(ordinal);

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var data = Get<byte[]>(ordinal);
            if (buffer == null)
                return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            var data = Get<string>(ordinal);
            if (buffer == null)
                return data.Length;
            int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
            data.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
    }
}
