/*
 * Fetches item type definitions by sending small Item XML requests through a SOAP action processor
 * and returning the processor's XML result. The request text comes from BuildSingleItemRequestDom
 * or from a pluggable post-request builder. GetItemTypeByXmlRequest parses that text into a fresh
 * XmlDocument and dispatches it under the current SOAP action name. The setters replace the action
 * name, item type, processor, request builder and result wrapper, so configuration has to happen
 * before requests are made. The aggregated path merges the responses for many ids into one
 * document.
 */
using System;
using System.Security;
using System.Xml;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Models;

namespace Aras.Server.Services.Metadata
{
    internal class ItemTypeRequestService : IItemTypeRequestService
    {
        /// <summary>
        /// Item type name placed in the type attribute of built requests; it defaults to ItemType.
        /// </summary>
        private string _type;
        private string _soapAction;
        private Func<string, XmlDocument, XmlDocument> _soapActionsProcessor;
        private Func<XmlDocument, XmlDocument, string, XmlNode> _wrapResponse;
        /// <summary>
        /// Produces the request XML for one id in ProcessAggregatedRequest, receiving the query
        /// params and the id.
        /// </summary>
        private Func<MetadataRequestQueryParams, string, string> _buildPostRequest;

        public ItemTypeRequestService(IErrorLookup errorLookup, ISoapActionProcessor soapActionProcessor)
        {
            _soapAction = "getitemtypeforclient";
            _type = "ItemType";
            _soapActionsProcessor = soapActionProcessor.ProcessSoapAction;
            _wrapResponse = (response, requestResult, _) =>
            {
                var item = Soap.GetNotNullResponseItem(requestResult, errorLookup);
                return response.ImportNode(item, true);
            };
            // The default builder ignores the query params and asks by id. It reads _type at call
            // time, so a later SetType still applies.
            _buildPostRequest = (itemId, itemTypeId) => BuildSingleItemRequestDom(CriteriaType.Id, itemTypeId);
        }

        public void SetSoapAction(string value)
        {
            this._soapAction = value;
        }

        public void SetType(string value)
        {
            this._type = value;
        }

        public void SetActionProcessor(Func<string, XmlDocument, XmlDocument> soapActionsProcessor)
        {
            this._soapActionsProcessor = soapActionsProcessor;
        }

        public void SetPostRequestBuilder(Func<MetadataRequestQueryParams, string, string> builder)
        {
            _buildPostRequest = builder;
        }
        
        public void SetPostProcessItemResultWrapper(Func<XmlDocument, XmlDocument, string, XmlNode> wrapper)
        {
            _wrapResponse = wrapper;
        }

        public XmlDocument ProcessAggregatedRequest(string[] itemTypeIds, MetadataRequestQueryParams requestQueryParams = null)
        {
            var resultDom = BaseXml.CreateNewXMLDocument();
            var itemsNode = Soap.MakeBordersImplementation(resultDom);
            // Sends one request per id and appends the results in input order. An empty array
            // yields only the container from MakeBordersImplementation, and a null array throws.
            foreach (var itemTypeId in itemTypeIds)
            {
                var response = GetItemTypeByXmlRequest(() => _buildPostRequest(requestQueryParams, itemTypeId));
                // The wrapper has to return a node owned by resultDom. The default one uses a deep
                // ImportNode because XmlDocument rejects appending a node created by another
                // document.
                var node = _wrapResponse(resultDom, response, itemTypeId);
                itemsNode.AppendChild(node);
            }

            return resultDom;
        }

        public XmlDocument GetItemById(string itemTypeId)
        {
            return GetItemTypeByXmlRequest(() => BuildSingleItemRequestDom(CriteriaType.Id, itemTypeId));
        }

        public XmlDocument GetItemByName(string itemTypeName)
        {
            return GetItemTypeByXmlRequest(() => BuildSingleItemRequestDom(CriteriaType.Name, itemTypeName));
        }
        public XmlDocument GetItemTypeByXmlRequest(Func<string> requestAction)
        {
            XmlDocument document = BaseXml.CreateNewXMLDocument();
            // LoadXml throws XmlException if the builder returns malformed text, before anything
            // reaches the processor.
            document.LoadXml(requestAction());
            return _soapActionsProcessor(_soapAction, document);
        }
        private string BuildSingleItemRequestDom(CriteriaType criteriaType, string criteriaValue)
        {
            // With _type ItemType and id ABC, the result is <Item
            // type='ItemType'><id>ABC</id></Item>.
            string result = $"<Item type='{_type}'>";
            // The criteria value is escaped so characters like < or & cannot break the element.
            // For example, "a&b" becomes "a&amp;b". Any criteria type other than NAME falls back
            // to an id lookup.
            string escapedValue = SecurityElement.Escape(criteriaValue);
            if (criteriaType == CriteriaType.Name)
            {
                result += $"<name>{escapedValue}</name>";
            }
            else
            {
                result += $"<id>{escapedValue}</id>";
            }

            return result + "</Item>";
        }
    }
}
