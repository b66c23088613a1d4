/*
 * Renders a report on SQL Server Reporting Services through its SOAP execution endpoint.
 * RenderAsync reads the server address and credentials from server config, asks the injected
 * factory for a client, resolves the report folder from the request or an Innovator variable, and
 * builds a DeviceInfo XML string from the request's display options. It then loads the report,
 * sets its parameters and renders it within one execution session, returning the bytes and MIME
 * type. The client channel is closed in a finally block whether the calls succeed or throw.
 */
using System;
using System.Xml;
using System.Net;
using System.ServiceModel;
using System.Threading.Tasks;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.SsrsReport.Models;

namespace Aras.Server.SsrsReport;

/// <summary>
/// SSR report proxy
/// </summary>
internal class SsrsReportProxy : ISsrsReportProxy
{
    private readonly IDatabase _database;
    private readonly IInnovatorVariables _innovatorVariables;
    private readonly IInnovatorServerConfig _innovatorServerConfig;
    private readonly IReportExecutionServiceSoapFactory _reportExecutionServiceSoapFactory;
    private readonly IErrorLookup _errorLookup;

    /// <summary>
    /// Initializes a new instance of the <see cref="SsrsReportProxy"/> class.
    /// </summary>
    /// <param name="database">Database instance</param>
    /// <param name="innovatorVariables">Innovator variables</param>
    /// <param name="innovatorServerConfig">Innovator server config</param>
    /// <param name="reportExecutionServiceSoapFactory">Report execution service soap factory</param>
    /// <param name="errorLookup">Error lookup</param>
    public SsrsReportProxy(IDatabase database, IInnovatorVariables innovatorVariables, IInnovatorServerConfig innovatorServerConfig, IReportExecutionServiceSoapFactory reportExecutionServiceSoapFactory, IErrorLookup errorLookup)
    {
        _database = database;
        _innovatorVariables = innovatorVariables;
        _innovatorServerConfig = innovatorServerConfig;
        _reportExecutionServiceSoapFactory = reportExecutionServiceSoapFactory;
        _errorLookup = errorLookup;
    }

    /// <summary>
    /// Throws InnovatorServerException when no report server is configured; exceptions from the
    /// SOAP calls propagate after the channel is closed.
    /// </summary>
    public async Task<ReportRenderResponse> RenderAsync(ReportRenderRequest requestQuery)
    {
        var reportingServicesConfig = _innovatorServerConfig.GetReportingServicesConfig();
        var reportServer = reportingServicesConfig.ReportServer;

        if (string.IsNullOrEmpty(reportServer))
        {
            throw new InnovatorServerException(_errorLookup.Lookup("ReportingServicesSettingsNotSpecifiedInInnovatorConfig"));
        }

        // A configured value ending in ReportServer gets a slash here, so the page name is
        // appended as ReportServer/ReportExecution2005.asmx.
        if (!reportServer.EndsWith("/", StringComparison.Ordinal))
        {
            reportServer = reportServer + "/";
        }
 
        // User, password and domain from config become the NTLM credential; the factory picks
        // transport security for https addresses and credential-only security otherwise.
        var reportExecutionService = _reportExecutionServiceSoapFactory.CreateReportExecutionServiceSoap(reportServer + Constants.ReportReportExecution2005PageName, 
            new NetworkCredential(reportingServicesConfig.User, reportingServicesConfig.Password, reportingServicesConfig.Domain));

        var reportFolder = requestQuery.Folder;
        // With no folder in the request, the Report Server Folder variable is read, defaulting to
        // Innovator Reports.
        if (string.IsNullOrEmpty(reportFolder))
        {
            var databaseId = _database.Id;
            reportFolder = _innovatorVariables.GetVariableValue("Report Server Folder", null, Constants.ReportServerFolderDefaultValue, out _);

            // Whitespace-only values count as blank here, unlike the plain empty check on the
            // request folder, and fall back to the database id.
            if (reportFolder.Trim().Length == 0)
            {
                reportFolder = databaseId;
            }
        }

        // Gives the folder a leading and trailing slash, so folder Innovator Reports and report
        // Parts give the path /Innovator Reports/Parts.
        if (!reportFolder.StartsWith("/", StringComparison.Ordinal))
        {
            reportFolder = "/" + reportFolder;
        }

        if (!reportFolder.EndsWith("/", StringComparison.Ordinal))
        {
            reportFolder = reportFolder + "/";
        }
        
        var reportName = requestQuery.Report;
        var reportPath = reportFolder + reportName;
        // Null history id: no stored snapshot is named for the load.
        string historyID = null;

        string format = requestQuery.Format;

        var devInfo = new XmlDocument();
#pragma warning disable CA5373 // XmlResolver: XmlDocument can do external resource resolution
        // Turns off external resource resolution before any XML is loaded into the document.
        devInfo.XmlResolver = null;
#pragma warning restore CA5373
        devInfo.LoadXml("<DeviceInfo/>");

        var parameters = requestQuery.Parameters;
        // Each empty display option gets a default: Parameters, Toolbar and Zoom become True, Area
        // becomes Report.
        if (string.IsNullOrEmpty(parameters))
        {
            parameters = "True";
        }

        // Options are appended as children of the DeviceInfo root in the order Parameters, Area,
        // Toolbar, Zoom, each holding its value as text.
        XmlElement chId = devInfo.CreateElement("Parameters");
        chId.InnerText = parameters;
        devInfo.FirstChild.AppendChild(chId);

        parameters = requestQuery.Area;
        if (string.IsNullOrEmpty(parameters))
        {
            parameters = "Report";
        }

        chId = devInfo.CreateElement("Area");
        chId.InnerText = parameters;
        devInfo.FirstChild.AppendChild(chId);

        parameters = requestQuery.Toolbar;
        if (string.IsNullOrEmpty(parameters))
        {
            parameters = "True";
        }

        chId = devInfo.CreateElement("Toolbar");
        chId.InnerText = parameters;
        devInfo.FirstChild.AppendChild(chId);

        parameters = requestQuery.Zoom;
        if (string.IsNullOrEmpty(parameters))
        {
            parameters = "True";
        }

        chId = devInfo.CreateElement("Zoom");
        chId.InnerText = parameters;
        devInfo.FirstChild.AppendChild(chId);
        
        try
        {
            // The execution header returned here must be passed to the next two calls so they act
            // on the same server session.
            var loadReportResponse = await reportExecutionService.LoadReportAsync(new LoadReportRequest(null, reportPath, historyID));

            // Parameters are sent as an array with a fixed en-us language; an empty list sends an
            // empty array.
            await reportExecutionService.SetExecutionParametersAsync(new SetExecutionParametersRequest(loadReportResponse.ExecutionHeader, null, requestQuery.ParametersList.ToArray(), "en-us"));

            // The requested format and the serialised DeviceInfo string go to Render; a null
            // format is passed on unchanged.
            var renderRequest = new RenderRequest(loadReportResponse.ExecutionHeader, null, format, devInfo.OuterXml);
            var renderResponse = await reportExecutionService.RenderAsync(renderRequest);
            return new ReportRenderResponse
            {
                MimeType = renderResponse.MimeType,
                Result = renderResponse.Result,
            };
        }
        finally
        {
            // Runs on success and on failure, so the channel created for this call is closed or
            // aborted even when a SOAP call throws.
            CloseChannel(reportExecutionService);
        }
    }

    /// <summary>
    /// Takes object because the client is typed as the service interface; instances that are not
    /// ICommunicationObject are left alone.
    /// </summary>
    private static void CloseChannel(object channel)
    {
        if (channel is ICommunicationObject communicationObject)
        {
            try
            {
                // A faulted channel cannot be closed gracefully, so it is aborted instead.
                if (communicationObject.State == CommunicationState.Faulted)
                {
                    communicationObject.Abort();
                }
                else
                {
                    communicationObject.Close();
                }
            }
            catch (CommunicationException)
            {
                // If the graceful close fails or times out, Abort releases the channel without
                // rethrowing, so the render result or the original exception is not replaced.
                communicationObject.Abort();
            }
            catch (TimeoutException)
            {
                communicationObject.Abort();
            }
        }
    }
}
