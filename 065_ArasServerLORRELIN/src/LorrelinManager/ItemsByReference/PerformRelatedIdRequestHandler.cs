/*
 * Runs the get request held in ItemForReq through IGetItem and returns the response nodes matched
 * by XPath.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.ServiceModel;
using System.Xml;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference
{
  internal sealed class PerformRelatedIdRequestHandler : IActionHandler<PerformRelatedIdRequest, XmlNodeList>
  {
    private readonly IGetItem _getItem;

    public PerformRelatedIdRequestHandler(IGetItem getItem)
    {
      _getItem = getItem;
    }

    public XmlNodeList Invoke(PerformRelatedIdRequest action)
    {
      var request = action.Request;
      var tempDom = action.TempDom;
      var XPath = action.XPath;
      var itemForReq = action.ItemForReq;

      request.LoadXml(itemForReq);
      _getItem.GetItem(request, tempDom);

      // When HasZeroFault is true, the caller receives null rather than an empty node list.
      // Otherwise any fault is raised as a FaultException with code "20", using the fault string
      // as the reason.
      if (!tempDom.HasZeroFault())
      {
        if (tempDom.HasAnyFault())
        {
          throw new FaultException(new FaultReason(tempDom.GetFaultString()), new FaultCode("20"), "Action");
        }

        return tempDom.SelectNodes(XPath);
      }
      else { return null; }
    }
  }
}
