/*
 * Data for the frame that shows a work report alongside a warning about unauthorized presences.
 * The constructors store the label, data URL and list, replacing a null list with an empty one.
 * The short constructor sets the report type to "Print".
 */
using System.Collections.Generic;
using System.Web;

namespace CSBeHereWEB.Models.MonthEnd
{
    public class WorkReportFrameModel
    {
        public string UnauthorizedLabel { get; }

        public string ReportType { get; }

        public string DataUrl { get; }

        /// <summary>
        /// The only settable property; neither constructor assigns it.
        /// </summary>
        public string UnauthorizedUrl { get; set; }

        public List<string> UnauthorizedList { get; }

        public WorkReportFrameModel(string unauthorizedLabel, string dataUrl, List<string> unauthorizedList)
        {
            UnauthorizedLabel = unauthorizedLabel;
            DataUrl = dataUrl;
            UnauthorizedList = unauthorizedList ?? new List<string>();
            ReportType = "Print";
        }

        public WorkReportFrameModel(string unauthorizedLabel, string dataUrl, List<string> unauthorizedList, string reportType)
        {
            UnauthorizedLabel = unauthorizedLabel;
            DataUrl = dataUrl;
            UnauthorizedList = unauthorizedList ?? new List<string>();
            ReportType = reportType;
        }
    }
}
