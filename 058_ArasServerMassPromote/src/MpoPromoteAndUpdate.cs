/*
 * Promotes one item of a mass promotion to the promotion's target state and records the outcome on
 * its mass promotion record. Main reads the mass promotion and its records from a short-lived
 * cache, finds the record for the requested item_id and locks it as mpo_Manager, and it proceeds
 * only while that record is Pending. Promote issues promoteItem in a separate transaction, adding
 * the transition comment when the matching lifecycle transition asks for one. The record's
 * status_error becomes Complete or a Failed message and is saved before the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses.Interfaces;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Microsoft.Extensions.Caching.Memory;

namespace Aras.Server.MassPromote
{
    internal
    class MpoPromoteAndUpdate : IInternalMethod
    {
        /// <summary>
        /// Sliding expiry means that each read within a minute keeps the entry alive, so a run of
        /// promote calls for the same mass promotion reuses one server query.
        /// </summary>
        private static readonly MemoryCacheEntryOptions CacheItemPolicy = new MemoryCacheEntryOptions
        {
            SlidingExpiration = TimeSpan.FromMinutes(1)
        };

        private readonly Innovator _innovator;
        private readonly IErrorLookup _errorLookup;
        private readonly ICacheLifecycle _cacheLifecycle;
        private readonly ICacheTeam _cacheTeam;
        private readonly ITransactionManager _transactionManager;
        private readonly ISecurityPermissions _secPermissions;
        /// <summary>
        /// Keyed by mass promotion id; the values are MassPromotion snapshots built by
        /// GetMassPromotion.
        /// </summary>
        private readonly IMemoryCache _memoryCache;

        public
        MpoPromoteAndUpdate(
            IErrorLookup errorLookup,
            ICacheLifecycle cacheLifecycle,
            ICacheTeam cacheTeam,
            IServerConnection serverConnection,
            ITransactionManager transactionManager,
            ISecurityPermissions secPermissions,
            IMemoryCache memoryCache
        )
        {
            _errorLookup = errorLookup;
            _cacheLifecycle = cacheLifecycle;
            _cacheTeam = cacheTeam;
            _innovator = new Innovator(serverConnection);
            _transactionManager = transactionManager;
            _secPermissions = secPermissions;
            _memoryCache = memoryCache;
        }

        public
        void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var node = Soap.GetNotNullRequestItem(inDom, _errorLookup);
            var massPromotionId = node.GetItemProperty("id");
            // item_id is the id of the item to promote, and it is matched against each record's
            // before_promote_item_id.
            var recordItemId = node.GetItemProperty("item_id");

            var massPromotion = GetMassPromotion(massPromotionId);
            var massPromotionItem = massPromotion.MassPromotionItemNode;
            var massPromotionRecords = massPromotion.MassPromotionRecords;

            var itemTypeForPromotion = massPromotionItem.GetItemProperty("itemtype_name");
            XmlElement massPromotionRecordForAction;
            // A missing item_id, or one not found among the records, ends the request with
            // ArgumentException before any lock is taken.
            if (recordItemId != null && massPromotionRecords.ContainsKey(recordItemId))
                massPromotionRecordForAction = massPromotionRecords[recordItemId];
            else
                throw new ArgumentException(_errorLookup.Lookup("mpo_MassPromotionRecordNotExists",
                    itemTypeForPromotion, recordItemId));

            // construct item object, because node is in another XML DOM
            var massPromotionRecordItem = _innovator.newItem();
            // The Item wraps the element held in the cache entry itself, so the setProperty calls
            // below edit that same element.
            massPromotionRecordItem.dom = massPromotionRecordForAction.OwnerDocument;
            massPromotionRecordItem.node = massPromotionRecordForAction;
            AssertMassPromotionRecords(massPromotionRecordItem, itemTypeForPromotion, recordItemId);

            try
            {
                // Passing true makes the lock copy status_error from the lock result onto the
                // record, so the Pending check below sees the server's value rather than the
                // cached one.
                using (var lockedItemScope = new MpoLockedItemScope(_secPermissions, massPromotionRecordItem, true))
                {
                    // lock acquired
                    if (!string.Equals(
                            massPromotionRecordForAction.GetItemProperty("status_error"),
                            "Pending",
                            StringComparison.Ordinal))
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                            _errorLookup.Lookup("mpo_MassPromotionRecordWasProcessed")));

                    // Only promotion failures are caught here; in every case the finally block
                    // saves the record, and any other exception still propagates after that save.
                    try
                    {
                        var targetState = massPromotionItem.GetItemProperty("target_state");
                        var transitionComment = massPromotionItem.GetItemProperty("transition_comment");
                        Promote(itemTypeForPromotion, recordItemId, targetState, transitionComment,
                            massPromotionRecordItem);
                        // This is reached only when Promote returned without throwing; is_promoted
                        // marks the record as done.
                        massPromotionRecordItem.setProperty("status_error", "Complete");
                        massPromotionRecordItem.setProperty("is_promoted", "1");
                    }
                    catch (InnovatorServerException e)
                    {
                        // A lock conflict on the promoted item gets a fixed message, while other
                        // server errors use the SOAP fault string.
                        var errorMessage = e is ItemIsLockedException
                            ? "Item locked during operation"
                            : GetErrorMessage(e);
                        // For example, fault text "Access denied" is stored as "Failed: Access
                        // denied".
                        massPromotionRecordItem.setProperty("status_error",
                            string.Format(CultureInfo.InvariantCulture, "Failed: {0}", errorMessage));
                    }
                    catch (ItemErrorException e)
                    {
                        // ItemErrorException comes from ItemHelper.AssertItem, for example when
                        // promoteItem returns an error result.
                        massPromotionRecordItem.setProperty("status_error",
                            string.Format(CultureInfo.InvariantCulture, "Failed: {0}", e.Message));
                    }
                    finally
                    {
                        // This runs after success or after either caught failure, so the new
                        // status and got_comment are written while the lock is still held; the
                        // scope then unlocks the record.
                        lockedItemScope.UpdateItem();
                    }

                    // This is reached only if the update succeeded, and it reads back the status
                    // that was just stored.
                    SetResult(outDom, massPromotionItem, massPromotionRecordItem);
                }
            }
            catch (ItemIsAlreadyLockedException)
            {
                // item is locked by another identity
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("mpo_MassPromotionRecordIsProcessing")));
            }
        }

        private
        void AssertMassPromotionRecords(
            Item massPromotionRecords,
            string itemTypeForPromotion,
            string itemIdForPromotion)
        {
            // Throws ArgumentException when getItemCount reports no items for the wrapped record
            // node.
            if (massPromotionRecords.getItemCount() == 0)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    _errorLookup.Lookup("mpo_MassPromotionRecordNotExists"),
                    itemTypeForPromotion,
                    itemIdForPromotion));
        }


        private static
        string GetErrorMessage(InnovatorServerException e)
        {
            // use SOAP faults, so that certain Data languages are translated into the correct system language
            // that way we can retrieve MPO records faults in the user's language and no more sorting through fault codes
            // is necessary
            return e.ToSoapFault().GetFaultString();
        }

        private
        void Promote(
            string itemTypeName,
            string itemId,
            string targetState,
            string comments,
            Item massPromotionRecord)
        {
            // The id goes in as an attribute, and the target state name goes in as the state
            // property of the promoteItem request.
            var promoteItem = _innovator.newItem(itemTypeName, "promoteItem");
            promoteItem.setAttribute("id", itemId);
            promoteItem.setProperty("state", targetState);
            // The comment is sent, and got_comment set to 1 on the record, only when the matching
            // transition asks for one; otherwise comments is left off.
            if (IsCommentRequired(itemTypeName, itemId, targetState))
            {
                promoteItem.setProperty("comments", comments);
                massPromotionRecord.setProperty("got_comment", "1");
            }

            Item resultItem = null;
            // We need to execute this into a separate transaction so the LockExtender does not interfere. In this
            // transaction, MassPromotionConnectionHook will lock the mpo_MassPromotionRecord item. If its lock is not
            // valid, WriteOperationChecker will raise its own error. However, also or if the LockExtender is not
            // triggered, WriteOperationChecker will still raise an error (if lock is not valid), but the LockExtender
            // might give the wrong result for this item already, so it must be triggered after this operation.
            _transactionManager.ExecuteInSeparateTransaction(database => { resultItem = promoteItem.apply(); });

            // resultItem is assigned inside the lambda; an error result throws ItemErrorException,
            // which Main turns into a Failed status.
            ItemHelper.AssertItem(resultItem);
        }

        private
        MassPromotion GetMassPromotion(string massPromotionId)
        {
            // A cache hit returns the stored entry without querying the server, so record data
            // comes from the first load; the lock in Main refreshes status_error for the one
            // record it acts on.
            if (_memoryCache.Get(massPromotionId) is MassPromotion massPromotionCached)
                return massPromotionCached;

            var massPromotionItem = _innovator.newItem("mpo_MassPromotion", "get");
            massPromotionItem.setID(massPromotionId);
            // Only these columns are needed: the item type to promote, the target state name and
            // the transition comment.
            massPromotionItem.setAttribute("select", "itemtype_name, target_state, transition_comment");

            var massPromotion = _innovator.newItem("mpo_MassPromotionRecord", "get");
            // before_promote_item_id becomes the dictionary key, and status_error is the starting
            // status checked in Main.
            massPromotion.setAttribute("select", "status_error, before_promote_item_id");
            massPromotionItem.addRelationship(massPromotion);

            var resultItem = massPromotionItem.apply();
            ItemHelper.AssertItem(resultItem);

            var massPromotionItemCacheEntry = new MassPromotion(resultItem);
            // Set replaces any earlier entry stored under the same id.
            _memoryCache.Set(massPromotionId, massPromotionItemCacheEntry, CacheItemPolicy);

            return massPromotionItemCacheEntry;
        }

        #region MassPromotion cache class

        /// <summary>
        /// Holds one mass promotion: its own node, plus its records indexed by the id of the item
        /// each record promotes.
        /// </summary>
        private
        class MassPromotion
        {
            private
            MassPromotion()
            {
                MassPromotionRecords = new Dictionary<string, XmlElement>();
            }

            public
            MassPromotion(Item item) : this()
            {
                MassPromotionItemNode = item.node;
                var massPromotionRelationships = item.getRelationships();
                var massPromotionRelationshipCount = massPromotionRelationships.getItemCount();
                for (var index = 0; index < massPromotionRelationshipCount; ++index)
                {
                    var relationship = massPromotionRelationships.getItemByIndex(index);
                    var relatedItemId = relationship.getProperty("before_promote_item_id");
                    var relatedItemNode = relationship.node;
                    // Add throws if two records share a before_promote_item_id or if the id is
                    // null, so building the snapshot fails in those cases.
                    MassPromotionRecords.Add(relatedItemId, relatedItemNode);
                }
            }

            public
            XmlElement MassPromotionItemNode { get; }

            public
            Dictionary<string, XmlElement> MassPromotionRecords { get; }
        }

        #endregion


        #region General Mass Promotion methods

        private static
        void SetResult(XmlDocument outDom, XmlElement massPromotionItem, Item massPromotionRecord)
        {
            var resultNode = outDom.CreateElement("Item");
            resultNode.SetAttribute("type", "mpo_MassPromotion");
            // The response carries only the mass promotion id and the single record just
            // processed, not the full record list.
            resultNode.SetAttribute("id", massPromotionItem.GetItemProperty("id"));

            var youngestMassPromotionRecord = outDom.CreateElement("Item");
            youngestMassPromotionRecord.SetAttribute("type", "mpo_MassPromotionRecord");
            youngestMassPromotionRecord.SetItemProperty("before_promote_item_id",
                massPromotionRecord.getProperty("before_promote_item_id"));
            youngestMassPromotionRecord.SetItemProperty("status", massPromotionRecord.getProperty("status_error"));
            youngestMassPromotionRecord.AddRelationship(resultNode);

            outDom.LoadXml(resultNode.OuterXml.WrapInEnvelope());
        }

        #endregion

        #region Promote Helper methods

        private
        bool IsCommentRequired(string itemType, string itemId, string targetState)
        {
            // The item is read fresh to get its creator, managers, owner, team and current state,
            // which decide which transitions the caller may use.
            var itemForPromotion = GetItemForPromotion(itemType, itemId);
            var promoteTransition = GetPromoteTransition(itemForPromotion, targetState);
            // if it is null, the user has no permission to that transition or the item is not being promoted to this
            // target state
            return promoteTransition != null && promoteTransition.GetComment;
        }

        private
        LifeCycleTransitionInfo GetPromoteTransition(Item itemForPromotion, string targetState)
        {
            var promoteInfo = CreatePromoteInfo(itemForPromotion);
            var transitions = GetTransitions(promoteInfo.CurrentStateId);
            // For example, with targetState "Released" a transition to "released" matches, because
            // names are compared ignoring case; the first such transition the permissions allow is
            // returned.
            return transitions.FirstOrDefault(transitionInfo =>
                string.Equals(transitionInfo.ToState.Name, targetState, StringComparison.OrdinalIgnoreCase) &&
                transitionInfo.AllowPromote(promoteInfo, _cacheTeam, _secPermissions));
        }

        private
        List<LifeCycleTransitionInfo> GetTransitions(string currentStateId)
        {
            // The SourceId of the current state is used as the lifecycle map id whose transitions
            // are listed.
            var currentStateLifecycleMapId = _cacheLifecycle.GetLCSInfo(currentStateId).SourceId;
            return _cacheLifecycle.GetLcTransitions(currentStateLifecycleMapId).ToList();
        }

        private static
        PromoteItemInfo CreatePromoteInfo(Item itemForPromotion)
        {
            var createdById = itemForPromotion.getProperty("created_by_id");
            var managedById = itemForPromotion.getProperty("managed_by_id");
            var ownedById = itemForPromotion.getProperty("owned_by_id");
            var teamId = itemForPromotion.getProperty("team_id");
            var currentState = itemForPromotion.getProperty("current_state");
            return new PromoteItemInfo(createdById, managedById, ownedById, teamId, currentState);
        }

        private
        Item GetItemForPromotion(string itemType, string itemId)
        {
            var getItemForPromotionMessage = _innovator.newItem(itemType, "get");
            getItemForPromotionMessage.setID(itemId);
            // Only the fields that PromoteItemInfo needs are selected; an error result throws
            // ItemErrorException.
            getItemForPromotionMessage.setAttribute("select",
                "created_by_id, managed_by_id, owned_by_id, team_id, current_state");

            var itemForPromotion = getItemForPromotionMessage.apply();
            ItemHelper.AssertItem(itemForPromotion);
            return itemForPromotion;
        }

        #endregion
    }
}
