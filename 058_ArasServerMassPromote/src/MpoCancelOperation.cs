/*
 * Cancels the still-pending records of one mass promotion and reports the status of each record.
 * Main loads the mass promotion with all its mpo_MassPromotionRecord relationships. For each
 * record whose status_error is exactly Pending, it locks the record as mpo_Manager through
 * MpoLockedItemScope, sets the status to Cancelled and saves it. Records that are already locked
 * are left as they are. SetResult then builds the response from the same loaded records, listing
 * each one's before_promote_item_id and status.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.MassPromote
{
    internal
    class MpoCancelOperation : IInternalMethod
    {
        private readonly IErrorLookup _errorLookup;
        private readonly ISecurityPermissions _secPermissions;
        private readonly Innovator _innovator;

        public
        MpoCancelOperation(
            IErrorLookup errorLookup,
            IServerConnection serverConnection,
            ISecurityPermissions secPermissions
        )
        {
            _errorLookup = errorLookup;
            _innovator = new Innovator(serverConnection);
            _secPermissions = secPermissions;
        }

        public
        void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var node = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            // The id must name an existing mass promotion; GetMassPromotion throws
            // ItemErrorException when the get returns an error.
            var massPromotionId = node.GetItemProperty("id");

            var massPromotion = GetMassPromotion(massPromotionId);
            var massPromotionRecords = GetMassPromotionRecords(massPromotion);
            foreach (var massPromotionRecord in massPromotionRecords)
                if (string.Equals(massPromotionRecord.getProperty("status_error"), "Pending", StringComparison.Ordinal))
                {
                    try
                    {
                        // The update is done while the lock is held, and leaving the using block
                        // unlocks the record again, also when UpdateItem throws.
                        using (var lockedItemScope = new MpoLockedItemScope(_secPermissions, massPromotionRecord))
                        {
                            massPromotionRecord.setProperty("status_error", "Cancelled");
                            lockedItemScope.UpdateItem();
                        }
                    }
                    catch (ItemIsAlreadyLockedException)
                    {
                        // if cannot lock the item, it means an mpo_Manager is currently editing this record and will unlock
                        // upon finishing its task
                        continue;
                    }
                }

            // The result reuses the records fetched at the start, whose nodes the loop changed, so
            // a record cancelled here shows "Cancelled".
            SetResult(outDom, massPromotion);
        }

        private static
        void SetResult(XmlDocument outDom, Item massPromotion)
        {
            var resultNode = outDom.CreateElement("Item");
            resultNode.SetAttribute("type", "mpo_MassPromotion");
            resultNode.SetAttribute("id", massPromotion.getID());
            foreach (var massPromotionRecord in GetMassPromotionRecords(massPromotion))
            {
                // Each record becomes a new Item attached to resultNode, with status_error
                // reported under the property name status.
                var relationship = outDom.CreateElement("Item");
                relationship.SetAttribute("type", "mpo_MassPromotionRecord");
                relationship.SetItemProperty("before_promote_item_id",
                    massPromotionRecord.getProperty("before_promote_item_id"));
                relationship.SetItemProperty("status", massPromotionRecord.getProperty("status_error"));
                relationship.AddRelationship(resultNode);
            }

            // resultNode was created in outDom but never appended to it; LoadXml replaces outDom's
            // whole content with the enveloped copy.
            outDom.LoadXml(resultNode.OuterXml.WrapInEnvelope());
        }

        private static
        IEnumerable<Item> GetMassPromotionRecords(Item massPromotion)
        {
            // This is an iterator, so each enumeration reads the relationship list from
            // massPromotion again instead of holding a copy.
            var massPromotionRecords = massPromotion.getRelationships("mpo_MassPromotionRecord");
            for (var i = 0; i < massPromotionRecords.getItemCount(); ++i)
                yield return massPromotionRecords.getItemByIndex(i);
        }


        private
        Item GetMassPromotion(string massPromotionId)
        {
            var massPromotionMessage = _innovator.newItem("mpo_MassPromotion", "get");
            massPromotionMessage.setID(massPromotionId);
            // The select limits the mass promotion's own columns; the nested record get has no
            // select of its own.
            massPromotionMessage.setAttribute("select", "id, status_error");

            var massPromotionRelationshipMessage = _innovator.newItem("mpo_MassPromotionRecord", "get");
            massPromotionMessage.addRelationship(massPromotionRelationshipMessage);

            var massPromotionItem = massPromotionMessage.apply();
            ItemHelper.AssertItem(massPromotionItem);
            return massPromotionItem;
        }
    }
}
