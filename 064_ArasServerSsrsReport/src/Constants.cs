namespace Aras.Server.SsrsReport;

/// <summary>
/// Constants
/// </summary>
internal static class Constants
{
    /// <summary>
    /// Report server folder default value
    /// </summary>
    public static string ReportServerFolderDefaultValue = "Innovator Reports";

    /// <summary>
    /// Report Execution 2005
    /// </summary>
    public static string ReportReportExecution2005PageName = "ReportExecution2005.asmx";
}
