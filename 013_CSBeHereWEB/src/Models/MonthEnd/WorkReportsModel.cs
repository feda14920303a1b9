/*
 * Model for the work-reports page. It builds a user selection bar and a person filter tree from
 * the session, each loaded through Get.
 */
using System.Web;
using Lantavex.Base;
using MilaLio;
using CSBeHereEFModel;
using CSBeHereWEB.Extensions;
using CSBeHereWEB.Models.Shared;
using System.Web.Mvc;
using MilaLio.Utils;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class WorkReportsModel
    {

        public UserSelectBarModel UserSelectBar { get; }

        public PersonGroupByTreeModel AttendanceFilter { get; }

        public WorkReportsModel(HttpSessionStateBase session)
        {
            UserSelectBar = new UserSelectBarModel(session);
            UserSelectBar.Get();

            AttendanceFilter = new PersonGroupByTreeModel(session, FilterDateType.None);
            // Enabled before Get so the employed and present options are part of the loaded
            // filter.
            AttendanceFilter.EmployedAndPresentOptions = true;
            AttendanceFilter.Get();
        }
    }
}
