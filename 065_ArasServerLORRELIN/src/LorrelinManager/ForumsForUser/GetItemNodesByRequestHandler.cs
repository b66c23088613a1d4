/*
 * Loads a request AML string, runs it as a get, and returns the Result/Item nodes of the response.
 * A faulted response gives an empty list rather than an exception. The request string must be
 * well-formed XML, or LoadXml throws.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lorrelin.LorrelinManager.ForumsForUser
{
  internal sealed class GetItemNodesByRequestHandler : IActionHandler<GetItemNodesByRequest, IEnumerable<XmlNode>>
  {
    private readonly IGetItem _getItem;

    public GetItemNodesByRequestHandler(IGetItem getItem)
    {
      this._getItem = getItem;
    }

    public IEnumerable<XmlNode> Invoke(GetItemNodesByRequest action)
    {
      string request = action.Request;
      List<XmlNode> xmlNodeList = new List<XmlNode>();
      XmlDocument doc1 = BaseXml.CreateNewXMLDocument();
      doc1.LoadXml(request);
      XmlDocument doc2 = BaseXml.CreateNewXMLDocument();
      this._getItem.GetItem(doc1, doc2);
      if (!Soap.HasAnyFault(doc2))
      {
        foreach (XmlNode selectNode in doc2.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item"))
          xmlNodeList.Add((XmlNode) selectNode);
      }
      return (IEnumerable<XmlNode>) xmlNodeList;
    }
  }
}
