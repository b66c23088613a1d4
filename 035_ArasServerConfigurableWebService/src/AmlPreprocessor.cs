/*
 * Prepares AML requests and inspects AML responses for the web service pipeline. Three public
 * methods hand their work straight to ODataRequestController, and two of them also pass this
 * instance's executor, with the logger going only to the add-to-get transform. CheckForSoapFault
 * turns a non-zero server fault into a typed exception. For MERGE requests,
 * HandleCalculatedRelatedItems walks the request's item tree, fetches the server's current copy of
 * each item that holds nested items, rewrites the nested ids to match that copy and drops
 * relationship items the server no longer returns. Each fetch is a separate get request through
 * the shared executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using Microsoft.AspNetCore.OData;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Aras.Server.Core;
using Aras.Server.OData;
using Aras.Server.ConfigurableWebServices.Exceptions;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;

namespace Aras.Server.ConfigurableWebServices
{
    internal class AmlPreprocessor : IAmlPreprocessor
    {
        private readonly IInnovatorRequestsExecutor _innovatorRequestsExecutor;
        private readonly ILogger _logger;

        /// <summary>
        /// Fault codes that CheckForSoapFault maps to ForbiddenException.
        /// </summary>
        private readonly string[] _accessDeniedCodes = new[]
        {
            "SOAP-ENV:Server.InsufficientPermissionsException",
            "SOAP-ENV:Server.PermissionsNoCanAddFoundException",
        };

        public AmlPreprocessor(IInnovatorRequestsExecutor innovatorRequestsExecutor,
            ILogger<AmlPreprocessor> logger)
        {
            _innovatorRequestsExecutor = innovatorRequestsExecutor;
            _logger = logger;
        }
        
        public bool IsAdditionalGetRequestProcessingNeeded(IODataRules odataRules, XmlDocument amlRequest, XmlDocument amlResponse)
        {
            return ODataRequestController.NeedDoAdditionalGetRequest(odataRules, amlRequest, amlResponse);
        }

        public void TransformAmlFromAddToGet(XmlDocument amlRequest, XmlDocument amlResponse, ref IODataRules odataRules, IODataMetadata odataMetadata)
        {
            // odataRules is passed by ref, so the controller can replace the caller's rules
            // object.
            ODataRequestController.TransformAmlFromAddToGet(amlRequest, amlResponse, ref odataRules, odataMetadata, _innovatorRequestsExecutor, _logger);
        }

        public void InsertRelatedItemsIdsInAmlRequest(XmlDocument amlRequest, IODataRules odataRules)
        {
            ODataRequestController.FixIdsOfRelatedItems(amlRequest, odataRules, _innovatorRequestsExecutor);
        }

        public void CheckForSoapFault(XmlDocument amlResponse)
        {
            // When there is no fault, or the fault is zero, there is nothing to map and the method
            // returns without throwing.
            if (!Soap.HasNonZeroFault(amlResponse))
                return;

            // The Envelope, Body and Fault steps match by local name and accept either the SOAP
            // envelope namespace or no namespace, but faultcode itself must be unqualified.
            var faultCodeNode = amlResponse.SelectSingleNode("/*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Fault' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/faultcode");
            var faultMessage = Soap.GetHumanReadableFaultMessage(amlResponse);
            
            // A missing faultcode gives a null code, which matches no case and falls through to
            // InvalidOperationException, so every fault that gets this far ends in a throw.
            Exception clientException = faultCodeNode?.InnerText switch
            {
                var code when _accessDeniedCodes.Contains(code) => new ForbiddenException(faultMessage),
                "SOAP-ENV:Server.MissingCriteriaException" => new BadRequestException(faultMessage),
                "SOAP-ENV:Server.PropertiesAreNotUniqueException" => new PropertiesAreNotUniqueException(faultMessage),
                _ => new InvalidOperationException(faultMessage),
            };
            
            throw clientException;
        }

        public void HandleCalculatedRelatedItems(XmlDocument amlRequest, IODataRules odataRules)
        {
            // Only MERGE requests are handled here; any other method leaves the request unchanged.
            if (odataRules.RequestHttpMethod == HttpRequestMethod.Merge)
            {
                // Cuts off the first eight characters, the length of "//Result", so a ResultXPath
                // of "//Result/Item" becomes "/Item" and is evaluated against the request
                // document.
                var queryPath = odataRules.ResultXPath["//Result".Length..];
                var itemNode = amlRequest.SelectSingleNode(queryPath);
                RefreshNestedItemsIds(itemNode);
            }
        }

        /// <summary>
        /// Recursive step. The early return for an item that has neither item-valued properties nor
        /// relationships is what ends the recursion, and each item that gets past it costs one get
        /// request to the server.
        /// </summary>
        private void RefreshNestedItemsIds(XmlNode itemNode)
        {
            var childItemNodes = GetItemTypePropertiesChildNodes(itemNode);
            var relationshipNodes = GetRelationshipNodes(itemNode);
            if (childItemNodes.Length == 0 && relationshipNodes.Length == 0)
            {
                return;
            }
            
            var id = itemNode.Attributes["id"].Value;
            var type = itemNode.Attributes["type"].Value;
            var relationshipTypes = GetRelationshipTypes(itemNode);

            // The refreshed copy is fetched with the request's relationship types expanded, so its
            // Relationships element can be compared with the request's.
            var refreshedNode = GetRefreshedItem(id, type, relationshipTypes);

            var getChildItemNodes = childItemNodes.Select(node => node.Name).ToArray();
            // Ids are matched by property element name, so only properties present both in the
            // request and in the refreshed item are updated, and the rest keep their request ids.
            var itemPropertiesIds = GetItemPropertiesIds(refreshedNode, getChildItemNodes);
            UpdateItemProperties(childItemNodes, itemPropertiesIds);

            var relationshipsIds = GetRelationshipsIds(refreshedNode);
            // Relationships missing from the refreshed item are removed from the request, and the
            // ones that match are refreshed in turn.
            UpdateRelationshipItemsIds(relationshipNodes, relationshipsIds);

            // Runs after the removals so that a Relationships element emptied above does not
            // remain in the request.
            RemoveRelationshipNodeIfEmpty(itemNode);
        }

        /// <summary>
        /// Builds a get request for one item. Each requested relationship type becomes an Item
        /// under Relationships with only a type attribute, so ["A","B"] gives two child Items, and
        /// an empty array adds no Relationships element.
        /// </summary>
        internal virtual XmlDocument BuildGetSingleItemRequest(string id, string type, string[] relationshipsToExpand)
        {
            // The id and type are set as attribute values after parsing, so their characters are
            // escaped by the document rather than read as markup.
            var literal = "<Item id=\"\" type=\"\" action=\"get\" ></Item>";
            var document = new XmlDocument();
            document.LoadXml(literal);
            ((XmlElement)document.FirstChild).SetAttribute("id", id);
            ((XmlElement)document.FirstChild).SetAttribute("type", type);
            if (relationshipsToExpand.Length > 0)
            {
                var relationships = document.FirstChild.AppendChild(document.CreateElement("Relationships"));
                foreach (var type1 in relationshipsToExpand)
                {
                    var relElement = relationships.AppendChild(document.CreateElement("Item"));
                    relElement.Attributes.Append(document.CreateAttribute("type")).Value = type1;
                }
            }

            return document;
        }

        private void UpdateItemProperties(XmlNode[] childItemNodes, Dictionary<string, string> itemPropertiesIds)
        {
            foreach (var initChildNode in childItemNodes)
            {
                // The first child node of the property is taken as the nested item; its id is
                // overwritten with the refreshed id before that item is refreshed recursively.
                var resultChildItem = initChildNode.ChildNodes[0] as XmlElement;
                if (itemPropertiesIds.TryGetValue(initChildNode.Name, out var newId))
                {
                    resultChildItem.Attributes["id"].Value = newId;
                    RefreshNestedItemsIds(resultChildItem);
                }
            }
        }

        /// <summary>
        /// The array is a snapshot taken before the loop, so removing a node from its parent does
        /// not disturb the iteration.
        /// </summary>
        private void UpdateRelationshipItemsIds(XmlNode[] initialRelationships, HashSet<string> relationshipItemIds)
        {
            foreach (var initialRelationship in initialRelationships)
            {
                if (relationshipItemIds.Contains(initialRelationship.Attributes["id"].Value))
                {
                    RefreshNestedItemsIds(initialRelationship);
                }
                else
                {
                    initialRelationship.ParentNode.RemoveChild(initialRelationship);
                }
            }
        }

        /// <summary>
        /// Sends the request as GET through the shared executor and returns the first Item under
        /// Result in the SOAP Body, or null when the response has none; Result and Item are matched
        /// without a namespace.
        /// </summary>
        internal virtual XmlNode GetRefreshedItem(string id, string type, string[] relationshipsToExpand)
        {
            var request = BuildGetSingleItemRequest(id, type, relationshipsToExpand);

            var responseGuid = _innovatorRequestsExecutor.ApplyAML(
                request, HttpRequestMethod.Get);

            var namespaceManager = new XmlNamespaceManager(responseGuid.NameTable);
            namespaceManager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");

            var refreshedNode = responseGuid.SelectSingleNode("//SOAP-ENV:Envelope/SOAP-ENV:Body/Result/Item",
                namespaceManager);
            return refreshedNode;
        }

        /// <summary>
        /// Pairs each request property name with the first refreshed child element of the same
        /// name. Names absent there, and Relationships, are skipped, and each remaining name maps
        /// to that property's id.
        /// </summary>
        private static Dictionary<string, string> GetItemPropertiesIds(XmlNode refreshedNode, string[] childItemNodes)
        {
            var dictionary = childItemNodes
                .Select(initNodeName => refreshedNode.ChildNodes.OfType<XmlElement>().FirstOrDefault(node => node.Name == initNodeName))
                .Where(node => node != null && node.Name != "Relationships")
                .ToDictionary(node => node.Name, node => GetItemPropertyId(node));

            return dictionary;
        }

        /// <summary>
        /// When the refreshed item has no Relationships element the set is empty, so every
        /// relationship in the request is then removed.
        /// </summary>
        private static HashSet<string> GetRelationshipsIds(XmlNode refreshedNode)
        {
            var relationshipsNode = GetRelationshipNode(refreshedNode);

            var relationshipItemIds = relationshipsNode?.ChildNodes.OfType<XmlElement>()
                .Select(node => node.Attributes["id"].Value)
                .ToHashSet()
                ?? new HashSet<string>();

            return relationshipItemIds;
        }

        /// <summary>
        /// A wrapped property such as &lt;owner&gt;&lt;Item id="X"/&gt;&lt;/owner&gt; yields "X"
        /// from the id attribute, and a bare property such as &lt;owner&gt;X&lt;/owner&gt; yields
        /// its text "X".
        /// </summary>
        private static string GetItemPropertyId(XmlNode node)
        {
            string id;
            if (node.ChildNodes.OfType<XmlElement>().FirstOrDefault(n => n.Name == "Item") is XmlElement idNode)
            {
                id = idNode.GetAttribute("id");
            }
            else
            {
                id = node.InnerText;
            }

            return id;
        }

        /// <summary>
        /// An item-valued property is a child node, other than Relationships, that has at least one
        /// Item child.
        /// </summary>
        private static XmlNode[] GetItemTypePropertiesChildNodes(XmlNode itemNode)
        {
            return itemNode.ChildNodes.OfType<XmlNode>()
                .Where(node => node.Name != "Relationships"
                    && node.ChildNodes.OfType<XmlNode>().Any(child => child.Name == "Item"))
                .ToArray();
        }

        private static XmlNode GetRelationshipNode(XmlNode itemNode)
        {
            return itemNode.ChildNodes.OfType<XmlNode>()
                .FirstOrDefault(node => node.Name == "Relationships");
        }

        private static XmlNode[] GetRelationshipNodes(XmlNode itemNode)
        {
            return GetRelationshipNode(itemNode)?.ChildNodes.OfType<XmlNode>().ToArray()
                ?? Array.Empty<XmlNode>();
        }

        /// <summary>
        /// Duplicates collapse, so relationship types A, A, B give A, B and each type is requested
        /// only once.
        /// </summary>
        private static string[] GetRelationshipTypes(XmlNode itemNode)
        {
            return GetRelationshipNodes(itemNode)?.Select(node => node.Attributes["type"].Value)
                .Distinct()
                .ToArray()
                ?? Array.Empty<string>();
        }

        /// <summary>
        /// Removes the Relationships element only when it has no child nodes at all.
        /// </summary>
        private static void RemoveRelationshipNodeIfEmpty(XmlNode itemNode)
        {
            var relationshipNode = GetRelationshipNode(itemNode);
            if (relationshipNode != null && relationshipNode.ChildNodes.Count == 0)
            {
                itemNode.RemoveChild(relationshipNode);
            }
        }
    }
}
