namespace CSBeHereWEB
{
    /// <summary>
    /// Names of controllers, actions and views, and of the session key of the current page.
    /// </summary>
    public static class WebConst
    {
        /// <summary>
        /// This is a session key, not a page name.
        /// </summary>
        public const string CurrentPage = "CurrentPage";
        /// <summary>
        /// This controller renders the error page from Application_Error.
        /// </summary>
        public const string UserHome = "UserHome";
        public const string DailyOverview = "DailyOverview";
        public const string Doors = "Doors";

        public static class Attendance
        {
            /// <summary>
            /// It must equal the controller class name without the Controller suffix.
            /// </summary>
            public const string This = "Attendance";
            public const string UserDevices = "UserDevices";
        }

        /// <summary>
        /// The default route uses these. The unauthorized redirect spells out ~/Login/Index, so
        /// renaming them means changing it too.
        /// </summary>
        public static class Login
        {
            public const string This = "Login";
            public const string Index = "Index";
            public const string TokenInvalid = "TokenInvalid";
            public const string Recovery = "Recovery";
            public const string RecoveryPassword = "RecoveryPassword";
        }

        public static class MonthEnd
        {
            /// <summary>
            /// It must equal the controller class name without the Controller suffix, and the
            /// values below must match its action names.
            /// </summary>
            public const string This = "MonthEnd";
            public const string BlockAuthorization = "BlockAuthorization";
            public const string MonthOverview = "MonthOverview";
            public const string MonthTable = "MonthTable";
            public const string ShiftEnumerator = "ShiftEnumerator";
            public const string MonthSaldos = "MonthSaldos";
            public const string WorkReports = "WorkReports";
            public const string ReportForWages = "ReportForWages";
            public const string ReportForWagesDoc = "ReportForWagesDoc";
            public const string UnauthorizedPresence = "UnauthorizedPresence";
            public const string WorkReport = "WorkReport";
        }
    }

    public static class RouteName
    {
        public const string Log = "log";
    }
}

// Namespaces the files import and that hold nothing they use.
namespace CSBeHereWEB.Helper { }
namespace CSBeHereWEB.Extensions.Shift { }
namespace CSBeHereWEB.Models.Overtime { }
namespace CSBeHereWEB.Models.Sheild { }
namespace CSBeHereWEB.Models.Reports { }
namespace CSBeHereEntity.Core { }
namespace CSBehereRes { }
namespace CSBeHereRes { }
namespace Lantavex.CsAuthentication { }
namespace Lantavex.DataAccess { }
namespace Lantavex.CourseReport { }
namespace Lantavex.Base.Dictionary { }
namespace MilaLio.dictionary.eform { }
namespace MilaLio.fundwork { }
namespace CSBeHereEFModel.SQL { }
namespace CsbehereLogic { }
namespace Controls { }
namespace Lantavex.Base.TimeExtension { }
namespace Lantavex.Base.Collections { }
namespace MilaLio.Base { }
namespace CSBeHereEFPlus.DAL { }
