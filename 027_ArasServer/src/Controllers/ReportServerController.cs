/*
 * Handles GET requests at /RSGateway.aspx by rendering a report through the SSRS report proxy and
 * returning it as a file. It first requires a session ID, binds the database named in the session
 * and initializes session localization. It then maps the query into a render request. Failures
 * come back as a SOAP-style XML message rather than as an HTTP error.
 */
using Aras.Server.Core;
using Aras.Server.Core.SoapActions;
using Aras.Server.Filters;
using Aras.Server.Models;
using Aras.Server.SsrsReport;
using Aras.Server.SsrsReport.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Aras.Server.Controllers
{
  [ApiController]
  [Route("/RSGateway.aspx")]
  [InnovatorXmlExceptionHandlingFilter]
  internal class ReportServerController : ControllerBase
  {
    private readonly IInnovatorContext _innovatorContext;
    private readonly ISsrsReportProxy _ssrsReportProxy;
    private readonly IDatabase _database;
    private readonly ISessionI18nContextInitializer _i18NContextInitializer;
    private readonly ISoapActionNameTransformer _soapActionNameTransformer;

    public ReportServerController(
      IInnovatorContext innovatorContext,
      ISsrsReportProxy ssrsReportProxy,
      IDatabase database,
      ISessionI18nContextInitializer i18NContextInitializer,
      ISoapActionNameTransformer soapActionNameTransformer)
    {
      _innovatorContext = innovatorContext;
      _ssrsReportProxy = ssrsReportProxy;
      _database = database;
      _i18NContextInitializer = i18NContextInitializer;
      _soapActionNameTransformer = soapActionNameTransformer;
    }

    [HttpGet]
    [ResponseCache(NoStore = true)]
    public async Task<IActionResult> Get([FromHeader(Name = "SOAPACTION")] string soapAction, [FromQuery] ReportRequestQuery reportQuery)
    {
      // Without a session ID the request stops before any database or report work and answers with
      // the access-denied message.
      if (string.IsNullOrEmpty(_innovatorContext.Session.ArasSessionId))
      {
        var result = CreateExceptionResponseMessage("Invalid Session parameter. Access Denied!", soapAction);
        return new ObjectResult(result);
      }
      // A missing report name yields an empty response, not an error.
      if (string.IsNullOrEmpty(reportQuery?.Report))
      {
        return new EmptyResult();
      }

      var dbName = _innovatorContext.Session["DatabaseName"];
      // The session's database name is copied into the request's DATABASE header before the
      // database is initialized from the context.
      HttpContext.Request.Headers["DATABASE"] = (string)dbName;
      _database.InitDataBase(_innovatorContext, null);

      _i18NContextInitializer.Initialize();

      try
      {
        // PDF is the format when the caller gives none.
        if (string.IsNullOrEmpty(reportQuery.Format)) reportQuery.Format = "PDF";

        var reportRenderRequest = new ReportRenderRequest
        {
          Area = reportQuery.Area,
          Folder = reportQuery.Folder,
          Format = reportQuery.Format,
          Parameters = reportQuery.Parameters,
          Report = reportQuery.Report,
          Toolbar = reportQuery.Toolbar,
          Zoom = reportQuery.Zoom
        };
        // Query keys starting with "np:" become named parameters with the prefix removed, so
        // np:Region=West gives Region=West; parameters with empty values are dropped.
        foreach (string record in Request.Query.Keys)
        {
          if (record.StartsWith("np:", StringComparison.Ordinal))
          {
            var parameterValue = new ParameterValue
            {
              Name = record.Substring(3, record.Length - 3),
              Value = (string)Request.Query[record]
            };
            if (!string.IsNullOrEmpty(parameterValue.Value)) reportRenderRequest.ParametersList.Add(parameterValue);
          }
        }
        ReportRenderResponse response = await _ssrsReportProxy.RenderAsync(reportRenderRequest);
        string mimeType = response.MimeType;
        // MHTML output is served as message/rfc822 whatever MIME type the proxy reports; the
        // format comparison is case-sensitive.
        if (string.Equals(reportQuery.Format, "MHTML", StringComparison.Ordinal))
        {
          mimeType = "message/rfc822";
        }
        return File(response.Result, mimeType);
      }
      catch (Exception ex)
      {
        // Only the exception message is kept, wrapped in the same response shape as the session
        // failure.
        var result = CreateExceptionResponseMessage(ex.Message, soapAction);
        return new ObjectResult(result);
      }
    }

    private System.Xml.XmlDocument CreateExceptionResponseMessage(string message, string soapAction)
    {
      var result = new System.Xml.XmlDocument();
      Soap.MakeResponseMessage(result, message, soapAction, _soapActionNameTransformer);
      return result;
    }
  }
}
