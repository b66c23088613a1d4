/*
 * Runs the server method VC_GetUserIsAliasIdentity on the User with the given id and returns the
 * id attribute of the response item. A fault is rethrown as InnovatorServerException, and
 * GetNotNullResponseItem is relied on to supply a non-null item.
 */
using System.Security;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser
{
  internal sealed class GetUserIsAliasIdentityIdHandler : IActionHandler<GetUserIsAliasIdentityId, string>
  {
    private readonly IApplyMethod _applyMethod;
    private readonly IErrorLookup _errorLookup;

    public GetUserIsAliasIdentityIdHandler(IApplyMethod applyMethod, IErrorLookup errorLookup)
    {
      this._applyMethod = applyMethod;
      this._errorLookup = errorLookup;
    }

    public string Invoke( GetUserIsAliasIdentityId action )
    {
      string userAliasId = action.UserId;
      XmlDocument doc1 = BaseXml.CreateNewXMLDocument();
      // The user id is escaped so quotes or angle brackets in it cannot break the id attribute.
      doc1.LoadXml("<Item type=\"User\" action=\"" + "VC_GetUserIsAliasIdentity" + "\" id=\"" + SecurityElement.Escape(userAliasId) + "\" />");
      XmlDocument doc2 = BaseXml.CreateNewXMLDocument();
      this._applyMethod.Apply(doc1, doc2);
      if (Soap.HasAnyFault(doc2))
        throw new InnovatorServerException(doc2);
      return Soap.GetNotNullResponseItem(doc2, this._errorLookup).Attributes["id"].Value;
    }
  }
}
