/*
 * Serves the SOAP endpoint at /Notifications.aspx. The public action dispatches on the SOAPACTION
 * header: only "GetNotifications" is handled, and any other value yields a SOAP fault whose text
 * comes from the error lookup. The handler takes the user ID and date from the request envelope
 * and builds two AML requests, one for notification messages and one for update info. It runs each
 * through the SOAP action processor as ApplyAML and merges every returned Item into one SOAP
 * result envelope.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Filters;
using Aras.Server.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Xml;

namespace Aras.Server.Controllers
{
  /// <summary>
  /// The Order values place authentication ahead of user-action validation.
  /// </summary>
  [ApiController]
  [Sessionless]
  [Route("/Notifications.aspx")]
  [AuthorizationFilter]
  [DatabaseResourceFilter]
  [AuthenticationFilter(Order = 1)]
  [ValidateUserActionFilter(Order = 2)]
  [InnovatorXmlExceptionHandlingFilter]
  internal class NotificationsController : ControllerBase
  {
    private readonly IErrorLookup _errorLookup;
    private readonly ISoapActionProcessor _soapActionProcessor;
    private readonly ILogger<NotificationsController> _logger;

    /// <summary>
    /// Placeholder {0} takes the user ID and {1} the expiration date; both are XML-escaped before
    /// being formatted in.
    /// </summary>
    private const string GetNotificationsAMLTemplate = @"<AML>
				<Item type=""Method"" action=""GetNotificationMessages"">
					<user_id>{0}</user_id>
					<expiration_date>{1}</expiration_date>
				</Item>
			</AML>";
    private const string GetUpdateInfoAML = @"<AML>
				<Item action=""GetUpdateInfo"" />
			</AML>";

    public NotificationsController(IErrorLookup errorLookup, ISoapActionProcessor soapActionProcessor, ILogger<NotificationsController> logger)
    {
      _errorLookup = errorLookup;
      _soapActionProcessor = soapActionProcessor;
      _logger = logger;
    }

    /// <summary>
    /// This controller accepts GetNotifications SOAP requests.
    /// </summary>
    [HttpPost]
    [Produces("application/xml")]
    public XmlDocument GetNotifications([FromHeader(Name = "SOAPACTION")] string soapAction, [FromBody] XmlDocument requestDom)
    {
      XmlDocument result = soapAction == "GetNotifications" ? GetNotifications(requestDom) : GetActionNotSupportedErrorResponse(soapAction);
      return result;
    }

    private XmlDocument GetActionNotSupportedErrorResponse(string soapAction)
    {
      var result = BaseXml.CreateNewXMLDocument();
      string errorMessage = _errorLookup.Lookup("ApplySoapAction_ActionNotSupported", soapAction);
      Soap.SetErrorMessage(result, FaultCodes.Aras_GeneralServerFault, errorMessage);
      return result;
    }

    private XmlDocument GetNotifications(XmlDocument requestDom)
    {
      var amlDocuments = new List<XmlDocument>();

      // Both values are found under Envelope/Body by local name, accepting the SOAP 1.1 envelope
      // namespace or no namespace, while GetNotifications and its children must be unqualified.
      string userId = requestDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/GetNotifications/Parameters/CurrentUserID").InnerText;
      string dateTime = requestDom.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/GetNotifications/Parameters/DateTime").InnerText;

      // Escaping keeps caller text from breaking the AML structure; for example, a user ID of a<b
      // becomes a&lt;b.
      string userIdEscaped = SecurityElement.Escape(userId);
      string dateTimeEscaped = SecurityElement.Escape(dateTime);
      var notificationAml = string.Format(CultureInfo.InvariantCulture, GetNotificationsAMLTemplate, userIdEscaped, dateTimeEscaped);
      amlDocuments.Add(BaseXml.CreateNewXMLDocument(notificationAml));
      amlDocuments.Add(BaseXml.CreateNewXMLDocument(GetUpdateInfoAML));

      // make soap result document with borders from the template
      XmlDocument result = BaseXml.CreateNewXMLDocument();
      // The envelope is built first so its Body/Result node exists for the loop below to append
      // into.
      Soap.MakeBordersImplementation(result, true);
      XmlNode resultNode = result.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result");

      foreach (var aml in amlDocuments)
      {
        // Validation sits outside the try, so a rejected AML is not logged and skipped but ends
        // the whole request.
        _soapActionProcessor.ValidateRequestXml(aml);

        XmlDocument operationResult;
        try
        {
          operationResult = _soapActionProcessor.ProcessSoapAction("ApplyAML", aml);
        }
        catch (Exception ex)
        {
          _logger.LogError(ex, "Failed to apply AML while retrieving user notifications.");
          // A failed AML is logged and skipped, so the response still carries the items from the
          // other request.
          continue;
        }

        XmlNodeList nodes = operationResult.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
        foreach (XmlNode node in nodes)
        {
          // Importing makes a deep copy owned by the result document, because a node from another
          // document cannot be appended directly.
          XmlNode oNewNode = result.ImportNode(node, true);
          resultNode.AppendChild(oNewNode);
        }
      }

      return result;
    }
  }
}
