/*
 * Handles POSTed SOAP-style requests. The SOAPACTION header and the XML body go to a SOAP action
 * processor, and its XML result becomes the response. The Order values fix the run order of the
 * numbered filters, from authentication through certificate expiry.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Filters;
using Aras.Server.Services;
using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Controllers;

[ApiController]
[ResponseCache(NoStore = true)]
[Route("/InnovatorServer.aspx")]
[AuthorizationFilter]
[DatabaseResourceFilter]
[AuthenticationFilter(Order = 1)]
[ValidateUserActionFilter(Order = 2)]
[ExternalAuthenticationLicenseFilter(Order = 3)]
[TelemetryLicenseFilter(Order = 4)]
[CertificateExpirationFilter(Order = 5)]
[InnovatorXmlExceptionHandlingFilter]
internal class InnovatorServerController : ControllerBase
{
    private readonly ISoapActionProcessor _soapActionProcessor;

    public InnovatorServerController(ISoapActionProcessor soapActionProcessor)
    {
        _soapActionProcessor = soapActionProcessor;
    }

    [HttpPost]
    [Produces("application/xml")]
    public XmlDocument ProcessInnovatorServerRequest(
        [FromHeader(Name = "SOAPACTION")] string soapAction,
        [FromBody] XmlDocument requestDom)
    {
        // Validation comes first, so ProcessSoapAction is reached only if ValidateRequestXml
        // returns without throwing.
        _soapActionProcessor.ValidateRequestXml(requestDom);
        return _soapActionProcessor.ProcessSoapAction(soapAction, requestDom);
    }
}
