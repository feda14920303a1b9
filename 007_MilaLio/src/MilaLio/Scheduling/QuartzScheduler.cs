using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using Quartz;
using Quartz.Impl;

namespace MilaLio.Scheduling
{
	/// <summary>
	/// The process's Quartz scheduler: the desktop builds it to store jobs, the server builds and
	/// starts it to run them, both on the ADO job store in the product database.
	/// </summary>
	public static class QuartzScheduler
	{
		public const string DefaultGroupName = "CSBeHere";

		/// <summary>
		/// Stands for "L" (the last day of the month) among the days of a monthly trigger.
		/// </summary>
		public const int LastDayOfMonth = -1;

		/// <summary>
		/// The interval of a trigger that fires only once.
		/// </summary>
		public static readonly TimeSpan Invifinity = TimeSpan.FromDays(36500);

		public static readonly int[] DaysOfMonth = new[] { LastDayOfMonth }.Concat(Enumerable.Range(1, 31)).ToArray();

		public static readonly Dictionary<DayOfWeek, string> DaysOfWeek = new Dictionary<DayOfWeek, string>
		{
			{ DayOfWeek.Monday, "pondělí" },
			{ DayOfWeek.Tuesday, "úterý" },
			{ DayOfWeek.Wednesday, "středa" },
			{ DayOfWeek.Thursday, "čtvrtek" },
			{ DayOfWeek.Friday, "pátek" },
			{ DayOfWeek.Saturday, "sobota" },
			{ DayOfWeek.Sunday, "neděle" }
		};

		/// <summary>
		/// The units in which a trigger can repeat within a day.
		/// </summary>
		public static readonly Dictionary<IntervalUnit, string> DayIntervalUnits = new Dictionary<IntervalUnit, string>
		{
			{ IntervalUnit.Second, "sekund" },
			{ IntervalUnit.Minute, "minut" },
			{ IntervalUnit.Hour, "hodin" }
		};

		public static IScheduler Current { get; private set; }

		/// <summary>
		/// The quartz section names the job store and its data source; the data source gets the
		/// product's connection string, turned into an Npgsql one when its provider is Npgsql (the
		/// database then being the SQL Server stand-in's PostgreSQL).
		/// </summary>
		public static void BuildScheduler(NameValueCollection quartz, string sqlConnectionString)
		{
			var properties = new NameValueCollection(quartz);
			string dataSource = "quartz.dataSource." + properties["quartz.jobStore.dataSource"];
			properties[dataSource + ".connectionString"] = properties[dataSource + ".provider"].StartsWith("Npgsql")
				? ToNpgsqlConnectionString(sqlConnectionString)
				: sqlConnectionString;
			Current = new StdSchedulerFactory(properties).GetScheduler().Result;
		}

		/// <summary>
		/// Initial Catalog, User ID and Password, and the port after the comma of Data Source, reach
		/// the PostgreSQL server that the SQL Server stand-in reaches: on SQLSTANDIN_HOST, the port
		/// else SQLSTANDIN_PORT, Integrated Security as SQLSTANDIN_USER with SQLSTANDIN_PASSWORD.
		/// </summary>
		private static string ToNpgsqlConnectionString(string sqlConnectionString)
		{
			var sql = new SqlConnectionStringBuilder(sqlConnectionString);
			string[] server = sql.DataSource.Split(',');
			var npgsql = new DbConnectionStringBuilder
			{
				["Host"] = Environment.GetEnvironmentVariable("SQLSTANDIN_HOST") ?? "127.0.0.1",
				["Port"] = server.Length > 1 ? server[1].Trim() : Environment.GetEnvironmentVariable("SQLSTANDIN_PORT") ?? "5432",
				["Database"] = sql.InitialCatalog,
				["Username"] = sql.IntegratedSecurity ? Environment.GetEnvironmentVariable("SQLSTANDIN_USER") ?? "postgres" : sql.UserID,
				["Password"] = sql.IntegratedSecurity ? Environment.GetEnvironmentVariable("SQLSTANDIN_PASSWORD") ?? "" : sql.Password
			};
			return npgsql.ConnectionString;
		}
	}
}
