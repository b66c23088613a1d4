/*
 * Looks up the User behind an Alias identity and returns that user's email address and display
 * name. The caller's two scratch documents are reused: the query goes into the first, the second
 * is cleared and filled with the result, and the SOAP response is searched for the Alias's source
 * User. When no User is found, the method returns a pair of nulls. A User with an empty email
 * rolls back transactions and throws.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;

namespace Aras.Server.Mailing.SetUpAndSendMail.DataAccess;

internal sealed class GetAliasIdentityUserDetailsHandler(IGetItem getItem, ITransactionManager transactionManager)
    : IActionHandler<GetAliasIdentityUserDetails, (string emailToValue, string emailToName)>
{
  private readonly IGetItem _getItem = getItem;
  private readonly ITransactionManager _transactionManger = transactionManager;

  public (string emailToValue, string emailToName) Invoke(GetAliasIdentityUserDetails action)
  {
    XmlDocument tmpDom1 = action.tmpDom1;
    XmlDocument tmpDom2 = action.tmpDom2;
    XmlElement xmlElement = action.identity;

    // The identity's id is the related_id criterion, so the query finds Alias relationships that
    // point at this identity and selects only email and name from their source User.
    tmpDom1.LoadXml("<Item type='Alias' select='source_id(email,first_name,last_name)'>"
        + "<related_id>" + xmlElement.GetAttribute("id") + "</related_id>"
        + "</Item>");

    // Cleared so the query result does not mix with earlier content of the shared document.
    tmpDom2.RemoveAll();

    _getItem.GetItem(tmpDom1, tmpDom2);

    // The local-name and namespace tests accept the Envelope and Body elements with or without the
    // SOAP namespace.
    var xmlElement3 = (XmlElement)tmpDom2.SelectSingleNode(
        "/*[local-name()='Envelope' "
        + "and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' "
        + "or namespace-uri()='')]/*[local-name()='Body' "
        + "and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' "
        + "or namespace-uri()='')]/Result/Item[@type='Alias']/source_id/Item[@type='User']");

    if (xmlElement3 == null)
    {
      return (null, null);
    }

    var emailToValue = xmlElement3.GetNodeElement("email");

    if (string.IsNullOrEmpty(emailToValue))
    {
      // Transactions are rolled back before the exception leaves this method.
      _transactionManger.RollbackTransactions();
      throw new InnovatorServerException(
          FaultCodes.Aras_GeneralServerFault,
          "Email address for to_identity not found or invalid");
    }

    // First and last name are joined by one space, e.g. "Ann" and "Lee" give "Ann Lee"; if either
    // part is empty, the space stays at the edge.
    string emailToName = xmlElement3.GetNodeElement("first_name")
        + " " + xmlElement3.GetNodeElement("last_name");

    return (emailToValue, emailToName);
  }
}
