/*
 * Holds the configuration item key "ReportServerUrl" as a shared value.
 */
namespace WebAttendance
{
    public static class WebConsts
    {
        public static readonly string ReportServerUrlConfigItem = "ReportServerUrl";
    }
}
