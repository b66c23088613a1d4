using System.Net;

namespace Aras.Server.SsrsReport;

/// <summary>
/// Creates the report execution service client for an address and account.
/// </summary>
internal interface IReportExecutionServiceSoapFactory
{
    ReportExecutionServiceSoap CreateReportExecutionServiceSoap(string uriString, NetworkCredential credential);
}
