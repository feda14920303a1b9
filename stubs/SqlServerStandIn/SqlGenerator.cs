// Stands in for SQL Server: turns EF6 command trees into PostgreSQL commands.
// Queries become nested SELECTs: each relational node either adds its clause to the SELECT
// being built or wraps it as a derived table; a row value is kept as a tree of SQL
// expressions so that nested rows (joins, applies) flatten into columns. APPLY becomes
// LATERAL, LIKE becomes ILIKE (SQL Server's usual collation ignores case), NULLs sort as on
// SQL Server. Store identifiers are quoted in lower case (the PostgreSQL schema is lower
// case); store functions are "schema"."name"(...), table-valued ones set-returning functions
// in FROM. Insert and update read store-generated values with RETURNING. Stored procedures
// are called by SqlStandInCommand.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn
{
    internal sealed class SqlGenerator
    {
        private abstract class Val
        {
        }

        private sealed class Leaf : Val
        {
            public readonly string Sql;

            public Leaf(string sql)
            {
                Sql = sql;
            }
        }

        private sealed class Row : Val
        {
            public readonly List<KeyValuePair<string, Val>> Members = new List<KeyValuePair<string, Val>>();

            public Row Add(string name, Val value)
            {
                Members.Add(new KeyValuePair<string, Val>(name, value));
                return this;
            }

            public Val Get(string name)
            {
                foreach (var m in Members)
                    if (m.Key == name)
                        return m.Value;
                foreach (var m in Members)
                    if (string.Equals(m.Key, name, StringComparison.OrdinalIgnoreCase))
                        return m.Value;
                throw new InvalidOperationException("No member " + name);
            }
        }

        private enum Item { Table, Subquery, Function, Joined }

        private sealed class Sel
        {
            public string From;
            public Item Kind;
            public Val Row;
            public string Where, GroupBy, Limit, Offset;
            public bool WithTies, Distinct;
            public List<string> Order = new List<string>();
            public List<KeyValuePair<string, string>> Select;
            public Val Shape;

            public bool FromOnly => From != null && Where == null && GroupBy == null && Select == null && !Distinct
                && Order.Count == 0 && Limit == null && Offset == null;
        }

        private readonly List<KeyValuePair<string, Val>> _scope = new List<KeyValuePair<string, Val>>();
        private int _aliases;

        public static SqlStandInCommand CreateCommand(DbCommandTree tree)
        {
            var command = new SqlStandInCommand { Generated = true };
            var gen = new SqlGenerator();
            if (tree is DbFunctionCommandTree function)
            {
                var fn = function.EdmFunction;
                foreach (var p in fn.Parameters)
                    command.Parameters.Add(Parameter(p.Name, p.TypeUsage, Direction(p.Mode)));
                if (fn.CommandTextAttribute != null)
                {
                    command.CommandText = fn.CommandTextAttribute;
                    command.Generated = false;
                }
                else
                    command.Procedure = new[] { (fn.Schema ?? "dbo").ToLowerInvariant(), (fn.StoreFunctionNameAttribute ?? fn.Name).ToLowerInvariant() };
                return command;
            }
            foreach (var p in tree.Parameters)
                command.Parameters.Add(Parameter(p.Key, p.Value, ParameterDirection.Input));
            switch (tree)
            {
                case DbQueryCommandTree query:
                    command.CommandText = gen.Query(query.Query);
                    break;
                case DbInsertCommandTree insert:
                    command.CommandText = gen.Insert(insert);
                    break;
                case DbUpdateCommandTree update:
                    command.CommandText = gen.Update(update);
                    break;
                case DbDeleteCommandTree delete:
                    command.CommandText = gen.Delete(delete);
                    break;
                default:
                    throw new NotSupportedException("The SQL Server stand-in does not carry out " + tree.GetType().Name);
            }
            return command;
        }

        private static ParameterDirection Direction(ParameterMode mode)
        {
            switch (mode)
            {
                case ParameterMode.Out: return ParameterDirection.Output;
                case ParameterMode.InOut: return ParameterDirection.InputOutput;
                case ParameterMode.ReturnValue: return ParameterDirection.ReturnValue;
                default: return ParameterDirection.Input;
            }
        }

        private static SqlStandInParameter Parameter(string name, TypeUsage type, ParameterDirection direction)
            => new SqlStandInParameter
            {
                ParameterName = name,
                Direction = direction,
                IsNullable = true,
                NpgsqlType = NpgsqlType(type),
                ValueType = Kind(type) is PrimitiveTypeKind k ? PrimitiveType.GetEdmPrimitiveType(k).ClrEquivalentType : null
            };

        #region types and literals

        private static PrimitiveTypeKind? Kind(TypeUsage type)
        {
            switch (type.EdmType)
            {
                case PrimitiveType p: return p.PrimitiveTypeKind;
                case EnumType e: return e.UnderlyingType.PrimitiveTypeKind;
                default: return null;
            }
        }

        private static int? MaxLength(TypeUsage type)
            => type.Facets.TryGetValue("MaxLength", false, out Facet f) && !f.IsUnbounded && f.Value is int n ? n : (int?)null;

        private static string PgType(TypeUsage type)
        {
            switch (Kind(type))
            {
                case PrimitiveTypeKind.Boolean: return "boolean";
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "integer";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Single: return "real";
                case PrimitiveTypeKind.Double: return "double precision";
                // Precision and scale are not applied, so a cast to decimal(10,2) keeps every
                // digit here and 1.005 stays 1.005, where SQL Server rounds it to 1.01; the
                // decimal literal below is cast the same way.
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.String: return MaxLength(type) is int n ? "varchar(" + n + ")" : "text";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Time: return "time";
                // timestamptz keeps only the instant, so a value written as 10:00 +02:00 is read
                // back in the session's time zone, and Hour, Day and TruncateTime below work in
                // that zone, while SQL Server's datetimeoffset keeps the +02:00 and gives hour 10.
                case PrimitiveTypeKind.DateTimeOffset: return "timestamptz";
                // uuid values sort byte by byte from the first byte, while SQL Server orders
                // uniqueidentifier by its last six bytes first, so ordering by a Guid gives
                // another sequence here.
                case PrimitiveTypeKind.Guid: return "uuid";
                default: throw new NotSupportedException("The SQL Server stand-in has no PostgreSQL type for " + type.EdmType.Name);
            }
        }

        private static NpgsqlDbType? NpgsqlType(TypeUsage type)
        {
            switch (Kind(type))
            {
                case PrimitiveTypeKind.Boolean: return NpgsqlDbType.Boolean;
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return NpgsqlDbType.Smallint;
                case PrimitiveTypeKind.Int32: return NpgsqlDbType.Integer;
                case PrimitiveTypeKind.Int64: return NpgsqlDbType.Bigint;
                case PrimitiveTypeKind.Single: return NpgsqlDbType.Real;
                case PrimitiveTypeKind.Double: return NpgsqlDbType.Double;
                case PrimitiveTypeKind.Decimal: return NpgsqlDbType.Numeric;
                case PrimitiveTypeKind.String: return NpgsqlDbType.Text;
                case PrimitiveTypeKind.Binary: return NpgsqlDbType.Bytea;
                case PrimitiveTypeKind.DateTime: return NpgsqlDbType.Timestamp;
                case PrimitiveTypeKind.Time: return NpgsqlDbType.Time;
                case PrimitiveTypeKind.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                case PrimitiveTypeKind.Guid: return NpgsqlDbType.Uuid;
                default: return null;
            }
        }

        private static string Literal(object value)
        {
            if (value is Enum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            var ic = CultureInfo.InvariantCulture;
            switch (value)
            {
                case null: return "NULL";
                case bool b: return b ? "TRUE" : "FALSE";
                case byte _:
                case sbyte _:
                case short _: return "CAST(" + Convert.ToString(value, ic) + " AS smallint)";
                case int i: return i < 0 ? "(" + i.ToString(ic) + ")" : i.ToString(ic);
                case long l: return "CAST(" + l.ToString(ic) + " AS bigint)";
                case decimal d: return "CAST(" + d.ToString(ic) + " AS numeric)";
                case double d: return "CAST('" + d.ToString("R", ic) + "' AS double precision)";
                case float f: return "CAST('" + f.ToString("R", ic) + "' AS real)";
                case string s: return "'" + s.Replace("'", "''") + "'";
                // The format stops at microseconds, so 12:00:00.1234567 is written as
                // 12:00:00.123456, while SQL Server's datetime2 keeps the seventh digit and its
                // datetime type rounds to 12:00:00.123.
                case DateTime dt: return "TIMESTAMP '" + dt.ToString("yyyy-MM-dd HH:mm:ss.ffffff", ic) + "'";
                case DateTimeOffset dto: return "TIMESTAMPTZ '" + dto.ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", ic) + "'";
                case TimeSpan ts: return "TIME '" + ts.ToString(@"hh\:mm\:ss\.ffffff", ic) + "'";
                case Guid g: return "CAST('" + g.ToString() + "' AS uuid)";
                case byte[] bytes: return "decode('" + BitConverter.ToString(bytes).Replace("-", "") + "', 'hex')";
                default: throw new NotSupportedException("The SQL Server stand-in has no literal for " + value.GetType());
            }
        }

        private static string Ident(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

        private static string Quote(string alias) => "\"" + alias.Replace("\"", "\"\"") + "\"";

        private static string Table(EntitySetBase set)
        {
            var es = (EntitySet)set;
            return Ident(es.Schema ?? "dbo") + "." + Ident(es.Table ?? es.Name);
        }

        private static string FunctionName(EdmFunction f)
            => Ident(f.Schema ?? "dbo") + "." + Ident(f.StoreFunctionNameAttribute ?? f.Name);

        #endregion

        #region scope and select building

        private string NewAlias() => "t" + (++_aliases);

        private void Push(string name, Val value) => _scope.Add(new KeyValuePair<string, Val>(name, value));

        private void Pop() => _scope.RemoveAt(_scope.Count - 1);

        private Val Lookup(string name)
        {
            for (int i = _scope.Count - 1; i >= 0; i--)
                if (_scope[i].Key == name)
                    return _scope[i].Value;
            throw new InvalidOperationException("Variable " + name + " is not in scope.");
        }

        private string ScalarIn(DbExpression e, string variable, Val row)
        {
            Push(variable, row);
            string sql = Scalar(e);
            Pop();
            return sql;
        }

        private static void SetSelect(Sel s, Val value)
        {
            var list = new List<KeyValuePair<string, string>>();
            var used = new HashSet<string>();
            s.Shape = Columns(value, null, list, used);
            if (list.Count == 0)
                list.Add(new KeyValuePair<string, string>("1", "c"));
            s.Select = list;
        }

        private static Val Columns(Val value, string name, List<KeyValuePair<string, string>> list, HashSet<string> used)
        {
            if (value is Leaf leaf)
            {
                string alias = name ?? "c";
                if (alias.Length > 50)
                    alias = alias.Substring(0, 50);
                string unique = alias;
                for (int i = 1; !used.Add(unique); i++)
                    unique = alias + i;
                list.Add(new KeyValuePair<string, string>(leaf.Sql, unique));
                return new Leaf(unique);
            }
            var shape = new Row();
            foreach (var m in ((Row)value).Members)
                shape.Add(m.Key, Columns(m.Value, name == null ? m.Key : name + "_" + m.Key, list, used));
            return shape;
        }

        private static Val Rebase(Val shape, string alias)
        {
            if (shape is Leaf leaf)
                return new Leaf(alias + "." + Quote(leaf.Sql));
            var row = new Row();
            foreach (var m in ((Row)shape).Members)
                row.Add(m.Key, Rebase(m.Value, alias));
            return row;
        }

        private static IEnumerable<string> Leaves(Val value)
            => value is Leaf leaf ? new[] { leaf.Sql } : ((Row)value).Members.SelectMany(m => Leaves(m.Value));

        private static Val MapLeaves(Val value, Func<string, string> map)
        {
            if (value is Leaf leaf)
                return new Leaf(map(leaf.Sql));
            var row = new Row();
            foreach (var m in ((Row)value).Members)
                row.Add(m.Key, MapLeaves(m.Value, map));
            return row;
        }

        private static void Finish(Sel s)
        {
            if (s.Select == null)
                SetSelect(s, s.Row);
        }

        private static string Text(Sel s)
        {
            var sb = new StringBuilder("SELECT ");
            if (s.Distinct)
                sb.Append("DISTINCT ");
            sb.Append(string.Join(", ", s.Select.Select(c => c.Key + " AS " + Quote(c.Value))));
            if (s.From != null)
                sb.Append(" FROM ").Append(s.From);
            if (s.Where != null)
                sb.Append(" WHERE ").Append(s.Where);
            if (s.GroupBy != null)
                sb.Append(" GROUP BY ").Append(s.GroupBy);
            if (s.Order.Count > 0)
                sb.Append(" ORDER BY ").Append(string.Join(", ", s.Order));
            if (s.Offset != null)
                sb.Append(" OFFSET ").Append(s.Offset);
            if (s.Limit != null)
                sb.Append(s.WithTies ? " FETCH FIRST (" + s.Limit + ") ROWS WITH TIES" : " LIMIT " + s.Limit);
            return sb.ToString();
        }

        private Sel Wrap(Sel s)
        {
            Finish(s);
            string alias = NewAlias();
            return new Sel { From = "(" + Text(s) + ") AS " + alias, Kind = Item.Subquery, Row = Rebase(s.Shape, alias) };
        }

        private Sel FromChain(DbExpression e)
        {
            var s = Rel(e);
            return s.FromOnly ? s : Wrap(s);
        }

        private string JoinItem(Sel s, bool lateral, out Val row)
        {
            if (s.FromOnly && (s.Kind != Item.Joined || !lateral))
            {
                row = s.Row;
                if (s.Kind == Item.Joined)
                    return "(" + s.From + ")";
                return (lateral && s.Kind != Item.Table ? "LATERAL " : "") + s.From;
            }
            var w = Wrap(s);
            row = w.Row;
            return (lateral ? "LATERAL " : "") + w.From;
        }

        private static bool Sealed(Sel s) => s.Select != null || s.Distinct || s.Limit != null || s.Offset != null;

        #endregion

        #region relational expressions

        private string Query(DbExpression query)
        {
            var s = query.ResultType.EdmType is CollectionType ? Rel(query) : new Sel { Row = Value(query) };
            Finish(s);
            return Text(s);
        }

        private Sel Rel(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression scan:
                    return Scan(scan.Target);

                case DbFilterExpression filter:
                {
                    var s = Rel(filter.Input.Expression);
                    if (Sealed(s))
                        s = Wrap(s);
                    string where = ScalarIn(filter.Predicate, filter.Input.VariableName, s.Row);
                    s.Where = s.Where == null ? where : s.Where + " AND " + where;
                    return s;
                }

                case DbProjectExpression project:
                {
                    var s = Rel(project.Input.Expression);
                    if (s.Select != null)
                        s = Wrap(s);
                    Push(project.Input.VariableName, s.Row);
                    var value = Value(project.Projection);
                    Pop();
                    SetSelect(s, value);
                    return s;
                }

                case DbSortExpression sort:
                {
                    var s = Rel(sort.Input.Expression);
                    if (Sealed(s))
                        s = Wrap(s);
                    s.Order = SortKeys(sort.SortOrder, sort.Input.VariableName, s.Row);
                    return s;
                }

                case DbSkipExpression skip:
                {
                    var s = Rel(skip.Input.Expression);
                    if (Sealed(s))
                        s = Wrap(s);
                    s.Order = SortKeys(skip.SortOrder, skip.Input.VariableName, s.Row);
                    s.Offset = Scalar(skip.Count);
                    return s;
                }

                case DbLimitExpression limit:
                {
                    var s = Rel(limit.Argument);
                    if (s.Limit != null)
                        s = Wrap(s);
                    s.Limit = Scalar(limit.Limit);
                    s.WithTies = limit.WithTies && s.Order.Count > 0;
                    return s;
                }

                case DbDistinctExpression distinct:
                {
                    var s = Rel(distinct.Argument);
                    if (Sealed(s) || s.Order.Count > 0)
                        s = Wrap(s);
                    Finish(s);
                    s.Distinct = true;
                    return s;
                }

                case DbGroupByExpression group:
                    return GroupBy(group);

                case DbJoinExpression join:
                {
                    var left = FromChain(join.Left.Expression);
                    string item = JoinItem(Rel(join.Right.Expression), false, out Val rightRow);
                    Push(join.Left.VariableName, left.Row);
                    Push(join.Right.VariableName, rightRow);
                    string on = Scalar(join.JoinCondition);
                    Pop();
                    Pop();
                    string keyword = join.ExpressionKind == DbExpressionKind.InnerJoin ? " INNER JOIN "
                        : join.ExpressionKind == DbExpressionKind.LeftOuterJoin ? " LEFT JOIN " : " FULL JOIN ";
                    left.From += keyword + item + " ON " + on;
                    left.Kind = Item.Joined;
                    left.Row = new Row().Add(join.Left.VariableName, left.Row).Add(join.Right.VariableName, rightRow);
                    return left;
                }

                case DbCrossJoinExpression cross:
                {
                    var left = FromChain(cross.Inputs[0].Expression);
                    var row = new Row().Add(cross.Inputs[0].VariableName, left.Row);
                    foreach (var input in cross.Inputs.Skip(1))
                    {
                        left.From += " CROSS JOIN " + JoinItem(Rel(input.Expression), false, out Val inputRow);
                        row.Add(input.VariableName, inputRow);
                    }
                    left.Kind = Item.Joined;
                    left.Row = row;
                    return left;
                }

                case DbApplyExpression apply:
                {
                    var left = FromChain(apply.Input.Expression);
                    Push(apply.Input.VariableName, left.Row);
                    var right = Rel(apply.Apply.Expression);
                    Pop();
                    string item = JoinItem(right, true, out Val rightRow);
                    left.From += apply.ExpressionKind == DbExpressionKind.CrossApply ? " CROSS JOIN " + item : " LEFT JOIN " + item + " ON TRUE";
                    left.Kind = Item.Joined;
                    left.Row = new Row().Add(apply.Input.VariableName, left.Row).Add(apply.Apply.VariableName, rightRow);
                    return left;
                }

                case DbUnionAllExpression _:
                case DbIntersectExpression _:
                case DbExceptExpression _:
                {
                    var binary = (DbBinaryExpression)e;
                    var left = Rel(binary.Left);
                    Finish(left);
                    var right = Rel(binary.Right);
                    Finish(right);
                    string op = e is DbUnionAllExpression ? " UNION ALL " : e is DbIntersectExpression ? " INTERSECT " : " EXCEPT ";
                    string alias = NewAlias();
                    return new Sel
                    {
                        From = "((" + Text(left) + ")" + op + "(" + Text(right) + ")) AS " + alias,
                        Kind = Item.Subquery,
                        Row = Rebase(left.Shape, alias)
                    };
                }

                case DbFunctionExpression function:
                {
                    string alias = NewAlias();
                    string call = FunctionName(function.Function) + "(" + string.Join(", ", function.Arguments.Select(Scalar)) + ")";
                    var element = ((CollectionType)function.ResultType.EdmType).TypeUsage.EdmType;
                    if (element is RowType rowType)
                    {
                        var row = new Row();
                        foreach (var p in rowType.Properties)
                            row.Add(p.Name, new Leaf(alias + "." + Ident(p.Name)));
                        return new Sel { From = call + " AS " + alias, Kind = Item.Function, Row = row };
                    }
                    return new Sel { From = call + " AS " + alias + "(c)", Kind = Item.Function, Row = new Leaf(alias + ".c") };
                }

                case DbNewInstanceExpression collection:
                {
                    var element = ((CollectionType)collection.ResultType.EdmType).TypeUsage;
                    if (collection.Arguments.Count == 0)
                    {
                        var empty = new Sel { Row = NullOf(element), Where = "FALSE" };
                        Finish(empty);
                        return empty;
                    }
                    var rows = collection.Arguments.Select(a =>
                    {
                        var one = new Sel { Row = Value(a) };
                        Finish(one);
                        return one;
                    }).ToList();
                    if (rows.Count == 1)
                        return rows[0];
                    string alias = NewAlias();
                    return new Sel
                    {
                        From = "(" + string.Join(" UNION ALL ", rows.Select(r => "(" + Text(r) + ")")) + ") AS " + alias,
                        Kind = Item.Subquery,
                        Row = Rebase(rows[0].Shape, alias)
                    };
                }

                default:
                    throw new NotSupportedException("The SQL Server stand-in does not translate " + e.ExpressionKind + " as a set.");
            }
        }

        private Sel Scan(EntitySetBase set)
        {
            string alias = NewAlias();
            var row = new Row();
            foreach (var p in ((EntityType)set.ElementType).Properties)
                row.Add(p.Name, new Leaf(alias + "." + Ident(p.Name)));
            var es = (EntitySet)set;
            if (es.DefiningQuery != null)
                return new Sel { From = "(" + TSql.AdaptText(es.DefiningQuery, out _) + ") AS " + alias, Kind = Item.Subquery, Row = row };
            return new Sel { From = Table(set) + " AS " + alias, Kind = Item.Table, Row = row };
        }

        private List<string> SortKeys(IList<DbSortClause> keys, string variable, Val row)
        {
            Push(variable, row);
            var order = keys.Where(k => !(k.Expression is DbConstantExpression))
                .Select(k => Scalar(k.Expression) + (k.Ascending ? " ASC NULLS FIRST" : " DESC NULLS LAST")).ToList();
            Pop();
            return order;
        }

        private Sel GroupBy(DbGroupByExpression group)
        {
            var s = Rel(group.Input.Expression);
            if (Sealed(s))
                s = Wrap(s);
            s.Order.Clear();
            var inner = new List<KeyValuePair<string, string>>();
            Push(group.Input.VariableName, s.Row);
            foreach (var key in group.Keys)
                inner.Add(new KeyValuePair<string, string>(Scalar(key), "k" + inner.Count));
            Pop();
            int keyCount = inner.Count;
            var aggregateArguments = new List<List<string>>();
            Push(group.Input.GroupVariableName, s.Row);
            foreach (var aggregate in group.Aggregates)
            {
                var args = new List<string>();
                foreach (var argument in aggregate.Arguments)
                {
                    string name = "a" + inner.Count;
                    inner.Add(new KeyValuePair<string, string>(Scalar(argument), name));
                    args.Add(name);
                }
                aggregateArguments.Add(args);
            }
            Pop();
            if (inner.Count == 0)
                inner.Add(new KeyValuePair<string, string>("1", "k"));
            s.Select = inner;

            string alias = NewAlias();
            var properties = ((RowType)((CollectionType)group.ResultType.EdmType).TypeUsage.EdmType).Properties;
            var outer = new Sel { From = "(" + Text(s) + ") AS " + alias, Kind = Item.Subquery, Select = new List<KeyValuePair<string, string>>() };
            var shape = new Row();
            for (int i = 0; i < properties.Count; i++)
            {
                string sql = i < keyCount
                    ? alias + "." + Quote("k" + i)
                    : Aggregate((DbFunctionAggregate)group.Aggregates[i - keyCount], aggregateArguments[i - keyCount].Select(a => alias + "." + Quote(a)).ToList(), properties[i].TypeUsage);
                string name = properties[i].Name;
                outer.Select.Add(new KeyValuePair<string, string>(sql, name));
                shape.Add(name, new Leaf(name));
            }
            if (keyCount > 0)
                outer.GroupBy = string.Join(", ", Enumerable.Range(0, keyCount).Select(i => alias + "." + Quote("k" + i)));
            outer.Shape = shape;
            return outer;
        }

        private static string Aggregate(DbFunctionAggregate aggregate, List<string> args, TypeUsage resultType)
        {
            string inner = (aggregate.Distinct ? "DISTINCT " : "") + (args.Count == 0 ? "*" : string.Join(", ", args));
            string name = aggregate.Function.Name;
            // A store aggregate goes out under its own name in lower case, so one such as
            // CHECKSUM_AGG runs only if PostgreSQL has an aggregate of that name, unlike on SQL
            // Server.
            if (aggregate.Function.NamespaceName != "Edm")
                return name.ToLowerInvariant() + "(" + inner + ")";
            switch (name)
            {
                case "Count": return "CAST(count(" + inner + ") AS integer)";
                case "BigCount": return "count(" + inner + ")";
                case "Min": return "min(" + inner + ")";
                case "Max": return "max(" + inner + ")";
                case "Sum": return "CAST(sum(" + inner + ") AS " + PgType(resultType) + ")";
                // With an integer result type the cast rounds avg's fractional value, so the
                // values 1 and 2 average to 2 here, while SQL Server's AVG over integers truncates
                // to 1.
                case "Avg": return "CAST(avg(" + inner + ") AS " + PgType(resultType) + ")";
                case "StDev": return "CAST(stddev_samp(" + inner + ") AS " + PgType(resultType) + ")";
                case "StDevP": return "CAST(stddev_pop(" + inner + ") AS " + PgType(resultType) + ")";
                case "Var": return "CAST(var_samp(" + inner + ") AS " + PgType(resultType) + ")";
                case "VarP": return "CAST(var_pop(" + inner + ") AS " + PgType(resultType) + ")";
                default: throw new NotSupportedException("The SQL Server stand-in does not translate the aggregate " + name);
            }
        }

        #endregion

        #region values

        private Val Value(DbExpression e)
        {
            switch (e)
            {
                case DbVariableReferenceExpression variable:
                    return Lookup(variable.VariableName);
                case DbPropertyExpression property:
                {
                    var instance = Value(property.Instance);
                    return instance is Row row ? row.Get(property.Property.Name) : throw new InvalidOperationException("Property " + property.Property.Name + " of a scalar.");
                }
                case DbNewInstanceExpression instance when !(instance.ResultType.EdmType is CollectionType):
                {
                    var row = new Row();
                    var members = ((StructuralType)instance.ResultType.EdmType).Members;
                    for (int i = 0; i < instance.Arguments.Count; i++)
                        row.Add(members[i].Name, Value(instance.Arguments[i]));
                    return row;
                }
                case DbNullExpression _:
                    return NullOf(e.ResultType);
                case DbCaseExpression c when !(c.ResultType.EdmType is PrimitiveType || c.ResultType.EdmType is EnumType):
                {
                    var whens = c.When.Select(Scalar).ToList();
                    var thens = c.Then.Select(t => Leaves(Value(t)).ToList()).ToList();
                    var otherwise = Value(c.Else);
                    int n = 0;
                    return MapLeaves(otherwise, leaf =>
                    {
                        var sb = new StringBuilder("CASE");
                        for (int i = 0; i < whens.Count; i++)
                            sb.Append(" WHEN ").Append(whens[i]).Append(" THEN ").Append(thens[i][n]);
                        n++;
                        return sb.Append(" ELSE ").Append(leaf).Append(" END").ToString();
                    });
                }
                case DbElementExpression element:
                {
                    var s = Rel(element.Argument);
                    Finish(s);
                    string text = Text(s);
                    if (Leaves(s.Shape).Count() == 1)
                        return MapLeaves(s.Shape, _ => "(" + text + ")");
                    return MapLeaves(s.Shape, column =>
                    {
                        string alias = NewAlias();
                        return "(SELECT " + alias + "." + Quote(column) + " FROM (" + text + ") AS " + alias + ")";
                    });
                }
                default:
                    return new Leaf(Scalar(e));
            }
        }

        private static Val NullOf(TypeUsage type)
        {
            if (type.EdmType is StructuralType structural)
            {
                var row = new Row();
                foreach (var m in structural.Members.OfType<EdmProperty>())
                    row.Add(m.Name, NullOf(m.TypeUsage));
                return row;
            }
            return new Leaf("CAST(NULL AS " + PgType(type) + ")");
        }

        private string Scalar(DbExpression e)
        {
            switch (e)
            {
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                case DbParameterReferenceExpression parameter:
                    return "@" + parameter.ParameterName;
                case DbVariableReferenceExpression _:
                case DbPropertyExpression _:
                case DbElementExpression _:
                case DbNullExpression _:
                case DbNewInstanceExpression _:
                {
                    var value = Value(e);
                    if (value is Leaf leaf)
                        return leaf.Sql;
                    var leaves = Leaves(value).ToList();
                    if (leaves.Count == 1)
                        return leaves[0];
                    throw new NotSupportedException("The SQL Server stand-in cannot use a row as a single value.");
                }
                case DbComparisonExpression comparison:
                    // Text compares by PostgreSQL's rules, so 'ABC' = 'abc' and 'a' = 'a ' are
                    // both false here, while SQL Server's usual case-insensitive collation, which
                    // also ignores trailing spaces, finds both true; IN, DISTINCT and GROUP BY on
                    // text differ the same way.
                    return "(" + Scalar(comparison.Left) + ComparisonOperator(comparison.ExpressionKind) + Scalar(comparison.Right) + ")";
                case DbAndExpression and:
                    return "(" + Scalar(and.Left) + " AND " + Scalar(and.Right) + ")";
                case DbOrExpression or:
                    return "(" + Scalar(or.Left) + " OR " + Scalar(or.Right) + ")";
                case DbNotExpression not:
                    return "(NOT " + Scalar(not.Argument) + ")";
                case DbIsNullExpression isNull:
                    return "(" + string.Join(" AND ", Leaves(Value(isNull.Argument)).Select(x => x + " IS NULL")) + ")";
                case DbArithmeticExpression arithmetic:
                {
                    var args = arithmetic.Arguments.Select(Scalar).ToList();
                    switch (arithmetic.ExpressionKind)
                    {
                        case DbExpressionKind.Plus: return "(" + args[0] + " + " + args[1] + ")";
                        case DbExpressionKind.Minus: return "(" + args[0] + " - " + args[1] + ")";
                        case DbExpressionKind.Multiply: return "(" + args[0] + " * " + args[1] + ")";
                        case DbExpressionKind.Divide: return "(" + args[0] + " / " + args[1] + ")";
                        case DbExpressionKind.Modulo: return "(" + args[0] + " % " + args[1] + ")";
                        default: return "(- " + args[0] + ")";
                    }
                }
                case DbCaseExpression c:
                {
                    var sb = new StringBuilder("CASE");
                    for (int i = 0; i < c.When.Count; i++)
                        sb.Append(" WHEN ").Append(Scalar(c.When[i])).Append(" THEN ").Append(Scalar(c.Then[i]));
                    return sb.Append(" ELSE ").Append(Scalar(c.Else)).Append(" END").ToString();
                }
                case DbCastExpression cast:
                    // PostgreSQL rounds when it casts a fractional value to an integer type, so
                    // 2.7 becomes 3 here, while SQL Server's CAST truncates it to 2.
                    return "CAST(" + Scalar(cast.Argument) + " AS " + PgType(cast.ResultType) + ")";
                // ILIKE reads brackets as plain characters, so the pattern '[ab]%' matches only
                // text that starts with '[', while SQL Server's LIKE reads [ab] as either a or b.
                case DbLikeExpression like:
                    return "(" + Scalar(like.Argument) + " ILIKE " + Scalar(like.Pattern) + " ESCAPE "
                        + (like.Escape is DbNullExpression ? "''" : Scalar(like.Escape)) + ")";
                case DbInExpression @in:
                    return @in.List.Count == 0 ? "FALSE" : "(" + Scalar(@in.Item) + " IN (" + string.Join(", ", @in.List.Select(Scalar)) + "))";
                case DbIsEmptyExpression isEmpty:
                {
                    var s = Rel(isEmpty.Argument);
                    Finish(s);
                    return "(NOT EXISTS (" + Text(s) + "))";
                }
                case DbQuantifierExpression quantifier:
                {
                    var s = Rel(quantifier.Input.Expression);
                    if (Sealed(s))
                        s = Wrap(s);
                    string predicate = ScalarIn(quantifier.Predicate, quantifier.Input.VariableName, s.Row);
                    bool all = quantifier.ExpressionKind == DbExpressionKind.All;
                    if (all)
                        predicate = "(NOT " + predicate + ")";
                    s.Where = s.Where == null ? predicate : s.Where + " AND " + predicate;
                    SetSelect(s, new Leaf("1"));
                    return (all ? "(NOT EXISTS (" : "(EXISTS (") + Text(s) + "))";
                }
                case DbFunctionExpression function:
                    return Function(function);
                default:
                    throw new NotSupportedException("The SQL Server stand-in does not translate " + e.ExpressionKind + ".");
            }
        }

        private static string ComparisonOperator(DbExpressionKind kind)
        {
            switch (kind)
            {
                case DbExpressionKind.Equals: return " = ";
                case DbExpressionKind.NotEquals: return " <> ";
                case DbExpressionKind.GreaterThan: return " > ";
                case DbExpressionKind.GreaterThanOrEquals: return " >= ";
                case DbExpressionKind.LessThan: return " < ";
                default: return " <= ";
            }
        }

        #endregion

        #region functions

        private string Function(DbFunctionExpression e)
        {
            var f = e.Function;
            var a = e.Arguments.Select(Scalar).ToList();
            if (f.NamespaceName != "Edm")
            {
                if (!f.BuiltInAttribute)
                    return FunctionName(f) + "(" + string.Join(", ", a) + ")";
                // A built-in store function keeps its SQL Server name and arguments, so it runs
                // only where PostgreSQL has a function of that name that takes them; DATALENGTH,
                // for one, has no PostgreSQL function of that name.
                string name = f.StoreFunctionNameAttribute ?? f.Name;
                return f.NiladicFunctionAttribute ? name : name + "(" + string.Join(", ", a) + ")";
            }
            string Epoch(string x) => "EXTRACT(EPOCH FROM " + x + ")";
            string Part(string part) => "CAST(EXTRACT(" + part + " FROM " + a[0] + ") AS integer)";
            string Diff(string per) => "CAST(floor(" + Epoch(a[1]) + per + ") - floor(" + Epoch(a[0]) + per + ") AS integer)";
            string Add(string unit) => "(" + a[0] + " + make_interval(" + unit + " => " + a[1] + "))";
            string Numeric(string sql) => Kind(e.ResultType) == PrimitiveTypeKind.Decimal ? sql : "CAST(" + sql + " AS " + PgType(e.ResultType) + ")";
            bool offset = e.Arguments.Count > 0 && Kind(e.Arguments[0].ResultType) == PrimitiveTypeKind.DateTimeOffset;
            switch (f.Name)
            {
                case "Abs": return "abs(" + a[0] + ")";
                case "Ceiling": return "ceiling(" + a[0] + ")";
                case "Floor": return "floor(" + a[0] + ")";
                case "Round": return Numeric("round(CAST(" + a[0] + " AS numeric)" + (a.Count > 1 ? ", " + a[1] : "") + ")");
                case "Truncate": return Numeric("trunc(CAST(" + a[0] + " AS numeric), " + a[1] + ")");
                case "Power": return "power(" + a[0] + ", " + a[1] + ")";

                case "Concat": return "(" + a[0] + " || " + a[1] + ")";
                case "Contains": return "(strpos(lower(" + a[0] + "), lower(" + a[1] + ")) > 0)";
                case "StartsWith": return "(strpos(lower(" + a[0] + "), lower(" + a[1] + ")) = 1)";
                case "EndsWith": return "(right(lower(" + a[0] + "), length(" + a[1] + ")) = lower(" + a[1] + "))";
                case "IndexOf": return "strpos(lower(" + a[1] + "), lower(" + a[0] + "))";
                case "Left": return "left(" + a[0] + ", " + a[1] + ")";
                case "Right": return "right(" + a[0] + ", " + a[1] + ")";
                // length counts trailing spaces, so 'ab  ' gives 4 here, while SQL Server's LEN
                // gives 2.
                case "Length": return "length(" + a[0] + ")";
                case "LTrim": return "ltrim(" + a[0] + ")";
                case "RTrim": return "rtrim(" + a[0] + ")";
                case "Trim": return "btrim(" + a[0] + ")";
                // replace matches case exactly, so replacing 'b' with 'x' in 'ABC' changes nothing
                // here, while SQL Server's REPLACE under its usual case-insensitive collation
                // gives 'AxC'.
                case "Replace": return "replace(" + a[0] + ", " + a[1] + ", " + a[2] + ")";
                case "Reverse": return "reverse(" + a[0] + ")";
                case "Substring": return "substring(" + a[0] + " from " + a[1] + " for " + a[2] + ")";
                case "ToLower": return "lower(" + a[0] + ")";
                case "ToUpper": return "upper(" + a[0] + ")";

                case "Year": return Part("YEAR");
                case "Month": return Part("MONTH");
                case "Day": return Part("DAY");
                case "Hour": return Part("HOUR");
                case "Minute": return Part("MINUTE");
                case "Second": return "CAST(floor(EXTRACT(SECOND FROM " + a[0] + ")) AS integer)";
                case "Millisecond": return "(CAST(floor(EXTRACT(MILLISECONDS FROM " + a[0] + ")) AS integer) % 1000)";
                case "DayOfYear": return Part("DOY");
                // LOCALTIMESTAMP and now(), which also give the UTC time and the offset time, keep
                // the start time of the current transaction, so every read within one transaction
                // gives the same value, while SQL Server's current-time functions move on between
                // statements.
                case "CurrentDateTime": return "LOCALTIMESTAMP";
                case "CurrentUtcDateTime": return "(now() AT TIME ZONE 'UTC')";
                case "CurrentDateTimeOffset": return "now()";
                case "TruncateTime": return offset ? "date_trunc('day', " + a[0] + ")" : "date_trunc('day', CAST(" + a[0] + " AS timestamp))";
                case "CreateDateTime": return "make_timestamp(" + string.Join(", ", a) + ")";
                case "CreateTime": return "make_time(" + string.Join(", ", a) + ")";
                case "AddYears": return Add("years");
                case "AddMonths": return Add("months");
                case "AddDays": return Add("days");
                case "AddHours": return Add("hours");
                case "AddMinutes": return Add("mins");
                case "AddSeconds": return Add("secs");
                case "AddMilliseconds": return "(" + a[0] + " + " + a[1] + " * INTERVAL '1 millisecond')";
                case "AddMicroseconds": return "(" + a[0] + " + " + a[1] + " * INTERVAL '1 microsecond')";
                case "AddNanoseconds": return "(" + a[0] + " + " + a[1] + " / 1000 * INTERVAL '1 microsecond')";
                case "DiffYears": return "CAST(EXTRACT(YEAR FROM " + a[1] + ") - EXTRACT(YEAR FROM " + a[0] + ") AS integer)";
                case "DiffMonths":
                    return "CAST((EXTRACT(YEAR FROM " + a[1] + ") - EXTRACT(YEAR FROM " + a[0] + ")) * 12 + EXTRACT(MONTH FROM " + a[1] + ") - EXTRACT(MONTH FROM " + a[0] + ") AS integer)";
                case "DiffDays": return Diff(" / 86400");
                case "DiffHours": return Diff(" / 3600");
                case "DiffMinutes": return Diff(" / 60");
                case "DiffSeconds": return Diff("");
                case "DiffMilliseconds": return Diff(" * 1000");
                case "DiffMicroseconds": return Diff(" * 1000000");
                case "DiffNanoseconds": return Diff(" * 1000000000");

                case "BitwiseAnd": return "(" + a[0] + " & " + a[1] + ")";
                case "BitwiseOr": return "(" + a[0] + " | " + a[1] + ")";
                case "BitwiseXor": return "(" + a[0] + " # " + a[1] + ")";
                case "BitwiseNot": return "(~ " + a[0] + ")";
                case "NewGuid": return "gen_random_uuid()";
                default:
                    throw new NotSupportedException("The SQL Server stand-in does not translate the function Edm." + f.Name);
            }
        }

        #endregion

        #region modification

        private Val Target(DbExpressionBinding target, out string table, out string alias)
        {
            var set = ((DbScanExpression)target.Expression).Target;
            alias = NewAlias();
            table = Table(set) + " AS " + alias;
            var row = new Row();
            foreach (var p in ((EntityType)set.ElementType).Properties)
                row.Add(p.Name, new Leaf(alias + "." + Ident(p.Name)));
            return row;
        }

        private string Returning(DbExpression returning)
        {
            if (returning == null)
                return "";
            var list = new List<KeyValuePair<string, string>>();
            Columns(Value(returning), null, list, new HashSet<string>());
            return " RETURNING " + string.Join(", ", list.Select(c => c.Key + " AS " + Quote(c.Value)));
        }

        private static string Column(DbModificationClause clause) => Ident(((DbPropertyExpression)((DbSetClause)clause).Property).Property.Name);

        private string Insert(DbInsertCommandTree tree)
        {
            Push(tree.Target.VariableName, Target(tree.Target, out string table, out _));
            string sql = "INSERT INTO " + table
                + (tree.SetClauses.Count == 0
                    ? " DEFAULT VALUES"
                    : " (" + string.Join(", ", tree.SetClauses.Select(Column)) + ") VALUES ("
                      + string.Join(", ", tree.SetClauses.Select(c => Scalar(((DbSetClause)c).Value))) + ")")
                + Returning(tree.Returning);
            Pop();
            return sql;
        }

        private string Update(DbUpdateCommandTree tree)
        {
            var set = ((DbScanExpression)tree.Target.Expression).Target;
            Push(tree.Target.VariableName, Target(tree.Target, out string table, out _));
            var sets = tree.SetClauses.Select(c => Column(c) + " = " + Scalar(((DbSetClause)c).Value)).ToList();
            if (sets.Count == 0)
            {
                string key = Ident(set.ElementType.KeyMembers[0].Name);
                sets.Add(key + " = " + key);
            }
            string sql = "UPDATE " + table + " SET " + string.Join(", ", sets) + " WHERE " + Scalar(tree.Predicate) + Returning(tree.Returning);
            Pop();
            return sql;
        }

        private string Delete(DbDeleteCommandTree tree)
        {
            Push(tree.Target.VariableName, Target(tree.Target, out string table, out _));
            string sql = "DELETE FROM " + table + " WHERE " + Scalar(tree.Predicate);
            Pop();
            return sql;
        }

        #endregion
    }
}
