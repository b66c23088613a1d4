namespace Aras.Server.SsrsReport.Models;

/// <summary>
/// Carries the rendered bytes and their content type from the report service.
/// </summary>
internal class ReportRenderResponse
{
    /// <summary>
    /// Gets or sets the rendered report.
    /// </summary>
    public byte[] Result { get; set; }

    /// <summary>
    /// Gets or sets the mime type of report.
    /// </summary>
    public string MimeType { get; set; }
}
