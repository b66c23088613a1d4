/*
 * Runs the OnBeforeExecute event methods attached to a query definition as a chain, each method's
 * output document becoming the next one's input. It returns the final definition as a new Item, or
 * null when no such events exist. Before any method runs, every event relationship is checked
 * against the database by its id and related method id. The methods work on a deep copy of the
 * caller's DOM.
 */
using System;
using Aras.IOM;
using Aras.Server.Core.Abstractions.Internal;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.Core;
using Aras.IOME;

namespace Aras.QueryBuilder;

internal class OnBeforeExecuteEvaluator
{
    private readonly IMethodEvaluator _methodEvaluator;
    private readonly Aras.Server.Core.Abstractions.Internal.IGetItem _getItem;

    internal OnBeforeExecuteEvaluator(IMethodEvaluator methodEvaluator,
        Aras.Server.Core.Abstractions.Internal.IGetItem getItem)
    {
        this._methodEvaluator = methodEvaluator;
        this._getItem = getItem;
    }

    private class OnBeforeExecuteEventInfo(string eventItemId, string methodId)
    {
        internal readonly string EventItemId = eventItemId;
        internal readonly string MethodId = methodId;
    }

    internal Item Evaluate(Item itemDefinition)
    {
        var eventInfos = GetOnBeforeExecuteEventInfo(itemDefinition);
        if (eventInfos.Count == 0) return null;

        this.Validate(eventInfos);

        var domToTransform = (XmlDocument)itemDefinition.dom.CloneNode(deep: true);
        foreach (var eventInfo in eventInfos)
        {
            var result = new XmlDocument();
            this._methodEvaluator.ExecuteMethodById(eventInfo.MethodId, domToTransform, result);
            domToTransform = result;
        }

        var resultItem = itemDefinition.getInnovator().newItem();
        resultItem.dom = domToTransform;
        // The first Item element anywhere in the final document becomes the result node.
        resultItem.node = (XmlElement)domToTransform.SelectSingleNode("//Item");
        return resultItem;
    }

    private static List<OnBeforeExecuteEventInfo> GetOnBeforeExecuteEventInfo(Item itemDefinition)
    {
        // Matches relationship items under the definition's Relationships element, in the order
        // getItemsByXPath returns them.
        var xPath = "Relationships/Item[@type='qry_QueryDefinitionEvent' and event='OnBeforeExecute']";
        var eventItems = itemDefinition.getItemsByXPath(xPath).Enumerate();
        var eventInfos = new List<OnBeforeExecuteEventInfo>();
        foreach (var eventItem in eventItems)
        {
            var eventItemId = eventItem.getID();
            // An event without an id or a related method id stops evaluation with
            // InvalidOperationException.
            if (string.IsNullOrEmpty(eventItemId))
            {
                throw new InvalidOperationException("Event Id in Item: " + eventItem);
            }

            var methodId = eventItem.getProperty("related_id");
            if (string.IsNullOrEmpty(methodId))
            {
                throw new InvalidOperationException("Related Id in Item: " + eventItem);
            }

            eventInfos.Add(new OnBeforeExecuteEventInfo(eventItemId, methodId));
        }

        return eventInfos;
    }

    private void Validate(List<OnBeforeExecuteEventInfo> eventInfos)
    {
        var doc = new XmlDocument();
        // The query is an Item of type qry_QueryDefinitionEvent selecting id, holding an or of one
        // and-clause per event that matches both id and related_id.
        doc.LoadXml("<Item type='qry_QueryDefinitionEvent' select='id'/>");
        // Evaluate returns before calling Validate when the list is empty, so orElem is set
        // whenever the loop runs.
        var orElem = eventInfos.Any()
            ? (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement("or"))
            : null;

        foreach (var evenInfo in eventInfos)
        {
            var andElem = (XmlElement)orElem.AppendChild(doc.CreateElement("and"));
            var idElem = (XmlElement)andElem.AppendChild(doc.CreateElement("id"));
            idElem.InnerText = evenInfo.EventItemId;

            var relatedIdElem = (XmlElement)andElem.AppendChild(doc.CreateElement("related_id"));
            relatedIdElem.InnerText = evenInfo.MethodId;
        }

        var items = this._getItem.GetItem(doc);
        // Result items are read under Envelope/Body/Result, with the SOAP envelope namespace or no
        // namespace.
        var nodes = items.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
        // A count mismatch means some pair was not found. Two events with the same id and method
        // also yield fewer rows and fail here.
        if (nodes.Count != eventInfos.Count)
            throw new InvalidOperationException("Some Events are not stored in the DB. They must be stored in order to proceed.");
    }
}
