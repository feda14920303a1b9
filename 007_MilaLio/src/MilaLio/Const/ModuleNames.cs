/*
 * Names the application modules as string constants, grouped by comment into functions, overviews
 * and data. MODULES collects all twelve constants into one array; its order differs from the
 * declaration order, with SHIFT_ENUMERATOR placed last.
 */
namespace MilaLio.Const
{
	public static class ModuleNames
	{
		public const string LORRERO = "Lorrero";
		//1. Fucnkce
		public const string ROLES = "Roles";
		//2. Přehledy

		public const string DASHBOARD = "Dashboard";
		public const string DAY_OVERVIEW = "DayOverview";
		public const string MONTH_OVERVIEW = "MonthOverview";
		public const string MONTH_SALDOS = "MonthSaldos";
		public const string MONTH_TABLE = "MonthTable";
		public const string SHIFT_ENUMERATOR = "ShiftEnumerator";
		public const string WORK_LIST = "WorkList";
		public const string REPORT_FOR_WAGES = "ReportForWages";
		//3. Údaje
		public const string PERSONS = "Persons";
		public const string BLOCK_PRESENCE_AUTHORIZING = "BlockPresenceAuthorizing";

		/// <summary>
		/// A new module constant must also be listed here, or code that iterates MODULES will not
		/// see it.
		/// </summary>
		public static readonly string[] MODULES =
			[
				LORRERO,
				ROLES,
				DASHBOARD,
				DAY_OVERVIEW,
				MONTH_OVERVIEW,
				MONTH_SALDOS,
				MONTH_TABLE,
				WORK_LIST,
				REPORT_FOR_WAGES,
				PERSONS,
				BLOCK_PRESENCE_AUTHORIZING,
				SHIFT_ENUMERATOR
			];
	}
}
