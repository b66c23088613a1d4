/*
 * Runs the server method VC_GetAllUserIdentities on the User with the given id, escaped for XML,
 * and splits the Result text on '|' into identity ids. A faulted response gives an empty list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser
{
  internal sealed class GetUserIdentitiesHandler : IActionHandler<GetUserIdentities, List<string>>
  {
    private readonly IApplyMethod _applyMethod;

    public GetUserIdentitiesHandler(IApplyMethod applyMethod)
    {
      this._applyMethod = applyMethod;
    }

    public List<string> Invoke(GetUserIdentities action)
    {
      string userId = action.UserId;
      XmlDocument doc1 = BaseXml.CreateNewXMLDocument();
      doc1.LoadXml(string.Format( CultureInfo.InvariantCulture, "<Item type='User' id='{0}' action='{1}'/>", (object) SecurityElement.Escape(userId), (object) "VC_GetAllUserIdentities"));
      XmlDocument doc2 = BaseXml.CreateNewXMLDocument();
      this._applyMethod.Apply(doc1, doc2);
      if (!Soap.HasAnyFault(doc2))
        return doc2.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result").InnerText.Split('|').ToList<string>();
      return new List<string>();
    }
  }
}
