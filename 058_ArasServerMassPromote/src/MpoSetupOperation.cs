/*
 * Creates a new mass promotion together with one Pending record per item to be promoted. Main
 * moves the request item into a fresh AML document, checks that its type is mpo_MassPromotion,
 * turns it into an add stamped with the caller's user id, and looks up the items listed in idlist
 * of type itemtype_name. Each item found becomes an mpo_MassPromotionRecord add nested under the
 * mass promotion, holding its config id, keyed name, id and state. The whole query is then applied
 * in one call as the mpo_Manager identity, and the result goes to outDom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Security;

namespace Aras.Server.MassPromote
{
    internal
    class MpoSetupOperation : IInternalMethod
    {
        private readonly IApplyItem _applyItem;
        private readonly IErrorLookup _errorLookup;
        private readonly ISecurityPermissions _secPermissions;
        /// <summary>
        /// Read once in the constructor from the server connection, and stored as promoted_by_id on
        /// each new mass promotion.
        /// </summary>
        private readonly string _currentUserId;

        public
        MpoSetupOperation(
            IApplyItem applyItem,
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            ISecurityPermissions secPermissions)
        {
            _applyItem = applyItem;
            _errorLookup = errorLookup;
            _currentUserId = serverConnection.getUserID();
            _secPermissions = secPermissions;
        }

        public
        void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var amlQuery = BaseXml.CreateNewXMLDocument();
            // The request item is brought into a new document and read back from there, so every
            // later edit goes into amlQuery.
            BaseXml.ImportNode(Soap.GetNotNullRequestItem(inDom, _errorLookup), amlQuery, amlQuery);
            
            var massPromotionElement = Soap.GetNotNullRequestItem(amlQuery, _errorLookup);
            AssertItemType(massPromotionElement);

            massPromotionElement.SetAttribute("action", "add");
            massPromotionElement.SetAttribute("doGetItem", "0");
            massPromotionElement.SetItemProperty("promoted_by_id", _currentUserId);

            // ToArray runs the lazy lookup here, once, before any record is added, so lookup
            // errors surface at this point.
            var itemsForPromotions = GetItemsForPromotion(massPromotionElement).ToArray();
            AddMassPromotionRecords(amlQuery, massPromotionElement, itemsForPromotions);
            
            SaveMassPromotionItem(amlQuery, outDom);
        }

        private
        void AssertItemType(XmlElement massPromotionElement)
        {
            // The comparison is ordinal, so any other type, including a difference in letter case,
            // is rejected before anything is applied.
            if (!string.Equals(massPromotionElement.GetAttribute("type"), "mpo_MassPromotion", StringComparison.Ordinal))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("mpo_InvalidType"), "mpo_SetupOperation", "mpo_MassPromotion"));
        }

        private static
        void AddMassPromotionRecords(
            XmlDocument amlQuery,
            XmlElement massPromotionNode,
            IEnumerable<XmlNode> itemsForPromotions)
        {
            foreach (var itemForPromotion in itemsForPromotions)
            {
                var massPromotionRecordNode = amlQuery.CreateElement("Item");
                SetMassPromotionRecordNode(massPromotionRecordNode, itemForPromotion);
                // Each record is attached to the mass promotion node, so the single ApplyItem call
                // adds the promotion and all its records together.
                massPromotionRecordNode.AddRelationship(massPromotionNode);
            }
        }

        private static
        void SetMassPromotionRecordNode(XmlElement massPromotionRecordNode, XmlNode itemForPromotion)
        {
            massPromotionRecordNode.SetAttribute("type", "mpo_MassPromotionRecord");
            massPromotionRecordNode.SetAttribute("action", "add");
            massPromotionRecordNode.SetItemProperty("item_config_id", itemForPromotion.GetItemProperty("config_id"));
            massPromotionRecordNode.SetItemProperty("item_keyed_name", itemForPromotion.GetItemProperty("keyed_name"));
            // before_promote_item_id is the key that the promote and cancel operations later use
            // to find and report the record.
            massPromotionRecordNode.SetItemProperty("before_promote_item_id", itemForPromotion.GetItemProperty("id"));
            massPromotionRecordNode.SetItemProperty("state_before", itemForPromotion.GetItemProperty("state"));
            // Every new record starts as Pending, the only status that the promote and cancel
            // operations act on.
            massPromotionRecordNode.SetItemProperty("status_error", "Pending");
        }

        private
        void SaveMassPromotionItem(XmlDocument amlQuery, XmlDocument outDom)
        {
            var massPromoManagerId = Identity.GetByName("mpo_Manager");

            // Only this final add runs as mpo_Manager; the item lookup before it ran as the
            // caller.
            using (_secPermissions.GrantIdentity(massPromoManagerId))
            {
                _applyItem.ApplyItem(amlQuery, outDom);
            }
        }

        private
        IEnumerable<XmlNode> GetItemsForPromotion(XmlElement massPromotionElement)
        {
            var itemType = massPromotionElement.GetItemProperty("itemtype_name");
            var idList = massPromotionElement.GetItemProperty("idlist");
            return GetItemsForPromotion(itemType, idList);
        }

        private
        IEnumerable<XmlNode> GetItemsForPromotion(string itemTypeForPromotion, string itemsIdsForPromotion)
        {
            // A blank item type or id list yields no items, so the mass promotion is still added,
            // just with no records.
            if (string.IsNullOrWhiteSpace(itemTypeForPromotion) || string.IsNullOrWhiteSpace(itemsIdsForPromotion))
                yield break;

            var amlQuery = BaseXml.CreateNewXMLDocument();
            var itemForPromotion = BaseXml.AppendNewNode(amlQuery, "Item");
            itemForPromotion.SetAttribute("type", itemTypeForPromotion);
            itemForPromotion.SetAttribute("action", "get");
            itemForPromotion.SetAttribute("select", "id, keyed_name, config_id, state");
            // The whole idlist text goes into one id criterion with condition in; only items the
            // server returns get a record.
            itemForPromotion.SetItemProperty("id", itemsIdsForPromotion);
            itemForPromotion.SetItemPropertyAttribute("id", "condition", "in");

            var itemsResult = BaseXml.CreateNewXMLDocument();
            _applyItem.ApplyItem(amlQuery, itemsResult);
            // A fault response throws InnovatorServerException; because this method is an
            // iterator, that happens when Main enumerates it.
            AssertResult(itemsResult);

            var resultNode = itemsResult.GetResultNodeFromResponse();
            var itemsForPromotionCount = resultNode.ChildNodes.Count;
            for (var index = 0; index < itemsForPromotionCount; ++index)
            {
                var itemForPromotionNode = resultNode.ChildNodes.Item(index);
                if (itemForPromotionNode == null)
                    continue;

                yield return itemForPromotionNode;
            }
        }


        private static
        void AssertResult(XmlDocument amlResult)
        {
            if (amlResult.HasAnyFault())
                throw new InnovatorServerException(amlResult.GetHumanReadableFaultMessage());
        }
    }
}
