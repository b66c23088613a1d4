/*
 * Fetches the items that a reference points at for a list of item ids and returns the matching
 * Item nodes from a SOAP-shaped result. The reference is first classified through the action
 * processor, then each reference kind builds an AML get request its own way, some of them handing
 * the work to property or related-id request actions. The final AML is wrapped in an AML root,
 * applied into the output document, and each returned Item element with an itemtype property is
 * given typeId and type attributes. Any exception inside the work becomes an ArgumentException
 * with a looked-up message.
 */
using System.Collections.Generic;
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

internal sealed class GetItemsByReferenceHandler : IActionHandler<GetItemsByReference, XmlNodeList>
{
    private readonly IApplyAml _applyAml;
    private readonly ICacheItemType _cacheItemType;
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public GetItemsByReferenceHandler(IApplyAml applyAml,
            ICacheItemType cacheItemType,
            IErrorLookup errorLookup,
            IActionProcessor actionProcessor)
    {
        _applyAml = applyAml;
        _cacheItemType = cacheItemType;
        _errorLookup = errorLookup;
        _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Returns null when the built AML is empty; the related_id feed case returns the delegated
    /// result directly and skips the attribute patching at the end.
    /// </summary>
    public XmlNodeList Invoke(GetItemsByReference action)
    {
        var reference = action.Reference;
        var functionResult = action.FunctionResult;
        var itemTypeName = action.ItemTypeName;
        var idList = action.IdList;
        var forFeedOnly = action.ForFeedOnly;

        // The output document is given its borders before any request runs, because the delegated
        // actions and Apply both write into it and every XPath here expects
        // Envelope/Body/Result/Item.
        XmlDocument serverOutMessage = BaseXml.CreateNewXMLDocument();
        Soap.MakeBordersImplementation(serverOutMessage);

        XmlDocument serverInMessage = BaseXml.CreateNewXMLDocument();

        // Placeholders: {0} item type, {1} idlist attribute, {2} select attribute, {3} inner
        // content, which every Format call here fills with string.Empty; functionResult is already
        // joined in as the body of the Item.
        var amlRequest = "<Item type='{0}' {1} {2} action='get' >{3}" + functionResult + "</Item>";
        var defineReferenceTypeAction = new DefineReferenceType (reference);
        ReferenceType referenceType = _actionProcessor.Process(defineReferenceTypeAction);

        // This property list is sent as a select attribute only when forFeedOnly is true;
        // otherwise no select attribute is written.
        var select = "classification, config_id, generation, keyed_name";
        try
        {
            switch (referenceType)
            {
                case ReferenceType.ThisReference:
                    // Example: type Part, ids A and B, feed only gives <Item type='Part'
                    // idlist='A,B' select='classification, config_id, generation, keyed_name'
                    // action='get' > followed by functionResult.
                    select = forFeedOnly ? $"select='{select}'" : string.Empty;
                    amlRequest = string.Format(CultureInfo.InvariantCulture,
                            amlRequest,
                            itemTypeName,
                            $"idlist='{string.Join(",", idList)}'",
                            select,
                            string.Empty);
                    break;

                case ReferenceType.PropertyReferene:
                    // The lowercased reference is added to the select list so that the referencing
                    // property comes back with each item.
                    select = forFeedOnly ? $"select='{select}, {reference.ToLowerInvariant()}'" : string.Empty;
                    // Both the formatted first request and the raw template are passed on, and the
                    // action's result becomes the AML applied below.
                    var performPropertyRequestAction = new PerformPropertyRequest(
                            serverInMessage,
                            serverOutMessage,
                            "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item",
                            string.Format(CultureInfo.InvariantCulture,
                                          amlRequest,
                                          itemTypeName,
                                          $"idlist='{string.Join(",", idList)}'",
                                          select,
                                          string.Empty),
                            amlRequest,
                            reference.ToLowerInvariant(),
                            forFeedOnly);
                    amlRequest = _actionProcessor.Process(performPropertyRequestAction);
                    break;

                case ReferenceType.RelationshipsReference:
                    string url = string.Empty;
                    // The greedy pattern takes everything from the first "(" to the last ")":
                    // "A/B(related_id)" gives path "A/B" and id property "related_id". If the
                    // reference has no parentheses, the match is empty and Replace throws, which
                    // ends in the catch below.
                    string idProperty = Regex.Match(reference, @"\(.*\)").Value;
                    reference = reference.Replace(idProperty, string.Empty);
                    idProperty = Regex.Replace(idProperty, @"[\(\)]", string.Empty).ToLowerInvariant();
                    string[] typeProperties = reference.Split('/');
                    for (int i = 0; i < typeProperties.Length; i++)
                    {
                        // The first segment filters source_id by the id list; each later segment
                        // wraps the previous query as its source_id condition, so "A/B" with ids
                        // 1,2 yields a B query whose source_id is an A query on 1,2.
                        if (string.IsNullOrEmpty(url))
                        {
                            url = string.Format(CultureInfo.InvariantCulture, @"<Item type='{0}' action='get'><source_id condition='in'>{1}</source_id></Item>", typeProperties[i], string.Join(",", idList));
                        }
                        else
                        {
                            url = string.Format(CultureInfo.InvariantCulture, @"<Item type='{0}' action='get'><source_id condition='in'>{1}</source_id></Item>", typeProperties[i], url);
                        }
                    }

                    // For related_id in feed mode, the XPath reaches into the nested related_id
                    // Item nodes, and their result is returned as is.
                    if (string.Compare(idProperty, "related_id", StringComparison.OrdinalIgnoreCase) == 0 && forFeedOnly)
                    {

                        var performRelatedIdRequestAction = new PerformRelatedIdRequest(
                            serverInMessage,
                            serverOutMessage,
                                "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item/" + idProperty + "/Item",
                            url);
                        return _actionProcessor.Process(performRelatedIdRequestAction);
                    }
                    else
                    {
                        // In every other case, the nested relationship query is the first request,
                        // and the unformatted template is passed along for the follow-up step.
                        var innerPropertyRequestAction = new PerformPropertyRequest(
                                serverInMessage,
                                serverOutMessage,
                            "/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item",
                                   url,
                                   amlRequest,
                                   idProperty,
                                   forFeedOnly);
                        amlRequest = _actionProcessor.Process(innerPropertyRequestAction);
                    }
                    break;

                case ReferenceType.AmlReference:
                    // The reference is AML text whose variables are filled from these two values:
                    // the comma-joined ids and the item type name.
                    Dictionary<string, string> queryVariables = new Dictionary<string, string>
                    {
                        { "id", string.Join(",", idList) },
                        { "type", itemTypeName }
                    };
                    var prepareVariablesInReferenceAction = new PrepareVariablesInReference(
                            reference,
                            queryVariables);
                    amlRequest = _actionProcessor.Process(prepareVariablesInReferenceAction);
                    break;

            }

            if (!string.IsNullOrEmpty(amlRequest))
            {
                // The AML root gives LoadXml one document element even when the request holds
                // several Item elements.
                serverInMessage.LoadXml(@"<AML>" + amlRequest + @"</AML>");
                _applyAml.Apply(serverInMessage, serverOutMessage);

                var nodeList = serverOutMessage.SelectNodes("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
                if (nodeList is null)
                {
                    return null;
                }

                //"Patch" all nodes to add "typeId" attribute
                foreach (XmlNode node in nodeList)
                {
                    if (node is XmlElement element)
                    {
                        // Items whose itemtype property is missing or empty keep their attributes;
                        // otherwise the property value becomes typeId, and type is replaced by the
                        // name the cache holds for that id.
                        var itemTypeId = XmlItem.GetItemProperty(node, "itemtype");
                        if (!string.IsNullOrEmpty(itemTypeId))
                        {
                            element.SetAttribute("typeId", itemTypeId);
                            var itemTypeLabel = _cacheItemType.GetItemType(CriteriaType.Id, itemTypeId).Name;
                            element.SetAttribute("type", itemTypeLabel);
                        }
                    }
                }
                return nodeList;
            }

            return null;
        }
        catch
        {
            // The original exception is dropped; the message key depends only on forFeedOnly.
            throw new ArgumentException(_errorLookup.Lookup(forFeedOnly ? "LORRELIN_NotAllItemsAggregated" : "LORRELIN_NotAllFilesCollected"));
        }
    }
}
