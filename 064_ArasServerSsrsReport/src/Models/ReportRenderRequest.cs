/*
 * Carries one render call's inputs: Folder and Report form the server path, Format picks the
 * output, the remaining strings become display options, and ParametersList holds the report
 * parameters.
 */
using System.Collections.Generic;

namespace Aras.Server.SsrsReport.Models;

internal class ReportRenderRequest
{
    public string Folder { get; set; }

    public string Report { get; set; }

    public string Format { get; set; }

    public string Parameters { get; set; }

    public string Area { get; set; }

    public string Toolbar { get; set; }

    public string Zoom { get; set; }
    
    /// <summary>
    /// Gets the parameters.
    /// </summary>
    /// <value>The parameters list.</value>
    public List<ParameterValue> ParametersList { get; } = new();
}
