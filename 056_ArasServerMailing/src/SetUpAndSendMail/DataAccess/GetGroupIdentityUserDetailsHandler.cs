/*
 * Fetches an Identity by name together with its Member relationships, so a caller can walk the
 * member identities of a group. The query is built in the first scratch document, and the second
 * is cleared and filled by the item query. The method returns the matching Identity element, or
 * null when the response carries any fault.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;

namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

internal sealed class GetGroupIdentityUserDetailsHandler(
  IActionProcessor actionProcessor,
  IGetItem getItem,
  ITransactionManager transactionManager,
  ILogonUserInfo logonUserInfo) : IActionHandler<GetGroupIdentityUserDetails, XmlElement>
{
  private readonly IGetItem _getItem = getItem;
  private readonly ILogonUserInfo _logonUserInfo = logonUserInfo;
  private readonly ITransactionManager _transactionManger = transactionManager;
  private readonly IActionProcessor _actionProcessor = actionProcessor;

  public XmlElement Invoke(GetGroupIdentityUserDetails action)
  {
    XmlDocument tmpDom1 = action.tmpDom1;
    XmlDocument tmpDom2 = action.tmpDom2;
    string to_identity = action.to_identity;

    // Each Member relationship selects only the related identity's name; isCriteria='0' keeps the
    // relationship from filtering which identities match.
    tmpDom1.LoadXml("<Item type='Identity' select='id'>"
        + "<name/>"
        + "<Relationships>"
        + "<Item type='Member' action='get' select='related_id(name)' isCriteria='0'/>"
        + "</Relationships>"
        + "</Item>");

    // Fills the empty name element with the identity name to match.
    XmlItem.SetItemProperty(tmpDom1.DocumentElement, "name", to_identity);

    tmpDom2.RemoveAll();

    _getItem.GetItem(tmpDom1, tmpDom2);

    if (tmpDom2.HasAnyFault())
    {
      return null;
    }

    // Null is also returned when the response has no fault but contains no Identity element.
    return (XmlElement)tmpDom2.SelectSingleNode(
        "/*[local-name()='Envelope' "
        + "and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' "
        + "or namespace-uri()='')]/*[local-name()='Body' "
        + "and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' "
        + "or namespace-uri()='')]/Result/Item[@type='Identity']");
  }
}
