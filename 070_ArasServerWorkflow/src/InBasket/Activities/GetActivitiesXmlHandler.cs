/*
 * Loads activity items by id through an AML get and indexes them by their id attribute. The AML
 * comes from the PrepareGetActivitiesAml action. The request runs through IGetItem, and a SOAP
 * fault in the response is raised as an InnovatorServerException.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;
using Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.Aml;

#nullable enable

namespace Aras.Server.Workflow.InBasket.Activities
{
  internal sealed class GetActivitiesXmlHandler : IActionHandler<GetActivitiesXml, Dictionary<string ,XmlNode>>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly IGetItem _getItem;

    public GetActivitiesXmlHandler(IActionProcessor actionProcessor, IGetItem getItem)
    {
      _actionProcessor = actionProcessor;
      _getItem = getItem;
    }

    public Dictionary<string, XmlNode> Invoke(GetActivitiesXml action)
    {
      XmlNodeList activities = GetActivitiesXmlList(action.ActivitiesIds, action.Optimized);
      // The map is sized to the result count; if two nodes share an id, the later one overwrites
      // the earlier.
      var activitiesMap = new Dictionary<string, XmlNode>(activities.Count);
      for (int i = 0; i < activities.Count; i++)
      {
        var cur = (XmlElement)activities[i];
        activitiesMap[cur.GetAttribute("id")] = cur;
      }
      return activitiesMap;
    }

    private XmlNodeList GetActivitiesXmlList(List<string> activityIds, bool optimized)
    {
      XmlDocument getAmlXml = _actionProcessor.Process(new PrepareGetActivitiesAml(activityIds, optimized));
      XmlDocument serverResponse = BaseXml.CreateNewXMLDocument();
      _getItem.GetItem(getAmlXml, serverResponse);
      // A non-zero fault stops processing before any result is read.
      if (Soap.HasNonZeroFault(serverResponse))
      {
        throw new InnovatorServerException(serverResponse);
      }

      // The path accepts Envelope and Body either in the SOAP envelope namespace or with no
      // namespace, and keeps only Item elements of type Activity under Result.
      return serverResponse.SelectNodes(
                         "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                         "/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]" +
                         "/Result/Item[@type='Activity']");
    }
  }
}
