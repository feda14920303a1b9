// Stands in for SQL Server: turns PostgreSQL errors into System.Data.SqlClient.SqlException,
// which has no public constructor, so it is built through the internals that both the .NET
// Framework and Mono carry (SqlError, SqlErrorCollection.Add, SqlException.CreateException).
// Numbers: SQLSTATE '50000'..'52999' (RAISE ... USING ERRCODE = '50004') gives that number;
// P0001 (a plain RAISE EXCEPTION) gives 50000; 23505 gives 2627, 23503 gives 547, 23502 gives
// 515, 40P01 gives 1205; any other gives 0.
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Npgsql;

namespace SqlServerStandIn
{
    internal static class SqlErrors
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static int Number(string sqlState)
        {
            if (sqlState != null && sqlState.Length == 5 && sqlState.All(char.IsDigit))
            {
                int n = int.Parse(sqlState);
                if (n >= 50000 && n < 53000)
                    return n;
            }
            switch (sqlState)
            {
                case "P0001": return 50000;
                case "23505": return 2627;
                case "23503": return 547;
                case "23502": return 515;
                case "40P01": return 1205;
                default: return 0;
            }
        }

        public static SqlException ToSqlException(PostgresException e, string server)
            => Create(Number(e.SqlState), e.MessageText, server, e.Routine, e);

        public static SqlException Create(int number, string message, string server, string procedure, Exception inner)
        {
            var errorCtor = typeof(SqlError).GetConstructors(Any).OrderByDescending(c => c.GetParameters().Length).First();
            var args = errorCtor.GetParameters().Select(p => ErrorArgument(p, number, message, server, procedure, inner)).ToArray();
            var error = (SqlError)errorCtor.Invoke(args);

            var errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", Any, null, new[] { typeof(SqlError) }, null).Invoke(errors, new object[] { error });

            var withInner = typeof(SqlException).GetMethod("CreateException", Any, null,
                new[] { typeof(SqlErrorCollection), typeof(string), typeof(Guid), typeof(Exception) }, null);
            if (withInner != null)
                return (SqlException)withInner.Invoke(null, new object[] { errors, "", Guid.Empty, inner });
            return (SqlException)typeof(SqlException).GetMethod("CreateException", Any, null,
                new[] { typeof(SqlErrorCollection), typeof(string) }, null).Invoke(null, new object[] { errors, "" });
        }

        private static object ErrorArgument(ParameterInfo p, int number, string message, string server, string procedure, Exception inner)
        {
            switch (p.Name)
            {
                case "infoNumber": return number;
                // State, class and line are fixed here, while SQL Server reports them per error:
                // 2627 comes with class 14 and 1205 with class 13.
                case "errorState": return (byte)1;
                case "errorClass": return (byte)16;
                case "server": return server ?? "";
                case "errorMessage": return message ?? "";
                case "procedure": return procedure ?? "";
                case "lineNumber": return 0;
                case "win32ErrorCode": return 0u;
                case "exception": return inner;
                default: return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
            }
        }
    }
}
