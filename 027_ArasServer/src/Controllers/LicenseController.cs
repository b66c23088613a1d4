/*
 * Reports licence information as XML. GET builds an empty item element, and POST takes the request
 * item from a posted SOAP document. In both cases the licence info service writes its answer into
 * a fresh document, which is returned. Errors are rendered by the XML exception filter with the
 * action described as initialization.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Filters;
using Microsoft.AspNetCore.Mvc;

namespace Aras.Server.Controllers;

[ApiController]
[Produces("application/xml")]
[Route("/License.aspx")]
[InnovatorXmlExceptionHandlingFilter(ActionDescription = "initialization")]
[ResponseCache(NoStore = true)]
internal class LicenseController : ControllerBase
{
    private readonly IFrameworkLicenseInfo _frameworkLicenseInfo;
    private readonly IErrorLookup _errorLookup;

    public LicenseController(IFrameworkLicenseInfo frameworkLicenseInfo, IErrorLookup errorLookup)
    {
        _frameworkLicenseInfo = frameworkLicenseInfo;
        _errorLookup = errorLookup;
    }

    [HttpGet]
    public XmlDocument GetLicense()
    {
        XmlDocument licenseXml = BaseXml.CreateNewXMLDocument();
        XmlDocument outXml = BaseXml.CreateNewXMLDocument();
        // licenseXml only supplies an empty <Item/> as input; the document returned is outXml,
        // filled by the service.
        licenseXml.LoadXml("<Item/>");
        XmlElement result = licenseXml.DocumentElement;

        _frameworkLicenseInfo.GetLicenseInfo(result, outXml);

        return outXml;
    }

    [HttpPost]
    public XmlDocument GetLicenseByPost(XmlDocument inputDocument)
    {
        XmlDocument result = BaseXml.CreateNewXMLDocument();
        // The item found in the caller's document takes the place of the empty <Item/> that GET
        // builds.
        XmlElement item = Soap.GetNotNullRequestItem(inputDocument, _errorLookup);
        _frameworkLicenseInfo.GetLicenseInfo(item, result);

        return result;
    }
}
