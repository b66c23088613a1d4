using System.Threading.Tasks;
using Aras.Server.SsrsReport.Models;

namespace Aras.Server.SsrsReport;

/// <summary>
/// Renders a report on the configured report server.
/// </summary>
internal interface ISsrsReportProxy
{
    Task<ReportRenderResponse> RenderAsync(ReportRenderRequest requestQuery);
}
