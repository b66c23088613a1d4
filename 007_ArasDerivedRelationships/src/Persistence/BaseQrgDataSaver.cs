/*
 * Turns derived-relationship results into UnidrRecord sets, reconciles them with records already
 * stored, runs relationship-family event handlers before and after saving, and leaves the write
 * itself to a subclass. Persist is the entry point: it converts and filters the input, asks the
 * subclass for event arguments, fires the before event, records remediation counts, calls
 * PersistImplementation, then fires the after event. The item changes passed to Persist are held
 * in a field that the event code reads, so events are only meaningful when driven from inside
 * Persist. Subclasses choose the persistence kind, which families get events, what system
 * temporary information is passed, and whether handlers run at all.
 */
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.Api.Enums;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.Core;
using System.Collections.Generic;
using System.Linq;
using IMethodEvaluator = Aras.Server.Core.Abstractions.Internal.IMethodEvaluator;
using ItemChange = Aras.Server.Core.ChangeTracker.ItemChange;
using IdentityGrant = Aras.DerivedRelationships.Api.Enums.IdentityGrant;
using Action = Aras.DerivedRelationships.Api.Enums.Action;
using System;

#pragma warning disable IDE1006 // Naming Styles
#pragma warning disable SA1300 // Element should begin with upper-case letter
namespace Aras.DerivedRelationships.Persistence
{
    internal abstract class BaseQrgDataSaver : IQrgDataSaver
    {
        protected readonly UnidrRecordProvider _unidrRecordProvider;
        protected readonly IQueryBuilderQualifier _qualifier;
        protected readonly IMethodEvaluator _methodEvaluator;
        protected readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;

        private readonly ICacheItemType _cacheItemType;
        /// <summary>
        /// Set at the start of each Persist call and never null afterwards;
        /// ExecuteRelationshipFamilyEvents reads it to pick the item changes that belong to a
        /// family.
        /// </summary>
        private IReadOnlyCollection<ItemChange> _allItemChanges;

        /// <summary>
        /// Updated only when the persistence kind is Remediate; other kinds leave the value from an
        /// earlier call, or zero.
        /// </summary>
        public int RemediationAddedUnidrsCount { get; private set; }

        public int RemediationRemovedUnidrsCount { get; private set; }

        protected BaseQrgDataSaver(
            UnidrRecordProvider unidrRecordProvider,
            IQueryBuilderQualifier qualifier,
            IMethodEvaluator methodEvaluator,
            IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            ICacheItemType cacheItemType)
        {
            _unidrRecordProvider = unidrRecordProvider;
            _qualifier = qualifier;
            _methodEvaluator = methodEvaluator;
            _relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
            _cacheItemType = cacheItemType;
        }

        protected abstract PersistenceKind PersistenceKind { get; }

        /// <summary>
        /// Returns the add and delete sets that handlers see, as Item1 and Item2; a null result
        /// makes both null, so handlers then receive null relationship lists.
        /// </summary>
        protected abstract Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>> PrepareEventArguments(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete);

        protected abstract void PersistImplementation(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete);

        /// <summary>
        /// Lets a subclass skip every handler of a family once its relationship lists and matching
        /// item changes are known; the base always allows them.
        /// </summary>
        protected virtual bool IsCallEventHandlers(List<UnidrRelationship> newRelationships, List<UnidrRelationship> obsoleteRelationships, ItemChange[] drfItemChanges)
        {
            return true;
        }

        protected abstract IEnumerable<RelationshipFamily> GetRelationshipFamilies();

        protected abstract SystemTemporaryRelationshipsInfo GetSystemTemporaryRelationshipsInfo();

        public void Persist(IEnumerable<UnidrInfo> unidrInfosToAdd, IEnumerable<UnidrInfo> unidrInfosToDelete, IReadOnlyCollection<ItemChange> allItemChanges = null)
        {
            // Materialised once so each input sequence is enumerated a single time; null inputs
            // become empty arrays.
            var unidrInfosToAddArray = unidrInfosToAdd?.ToArray() ?? Array.Empty<UnidrInfo>();
            var unidrInfosToDeleteArray = unidrInfosToDelete?.ToArray() ?? Array.Empty<UnidrInfo>();

            _allItemChanges = allItemChanges ?? Array.Empty<ItemChange>();

            var unidrRecordsToAdd = new HashSet<UnidrRecord>();
            var unidrRecordsToDelete = new HashSet<UnidrRecord>();

            foreach (var unidrInfo in unidrInfosToAddArray)
            {
                unidrRecordsToAdd.Add(CastUnidrInfoToUnidrRecord(unidrInfo));
            }

            // Only the add set goes through the provider's filter; delete candidates are taken as
            // given.
            unidrRecordsToAdd = _unidrRecordProvider.FilterUnidrRecordsToAdd(unidrRecordsToAdd);

            foreach (var unidrInfo in unidrInfosToDeleteArray)
            {
                unidrRecordsToDelete.Add(CastUnidrInfoToUnidrRecord(unidrInfo));
            }

            // When stored records exist they drive the result: the caller's delete set is replaced
            // by stored records absent from the add set, and adds shrink to records not yet
            // stored. Example: stored {A,B} and adds {B,C} give deletes {A} and adds {C}. With no
            // stored records both sets stay as built above.
            var existedUnidrRecords = _unidrRecordProvider.GetExistingUnidrRecords();
            if (existedUnidrRecords.Any())
            {
                unidrRecordsToDelete = existedUnidrRecords.Where(r => !unidrRecordsToAdd.Contains(r)).ToHashSet();
                unidrRecordsToAdd = unidrRecordsToAdd.Where(r => !existedUnidrRecords.Contains(r)).ToHashSet();
            }

            // Computed once, before the write, so the same arguments reach both the before and the
            // after event.
            var unidrsTuple = PrepareEventArguments(unidrRecordsToAdd, unidrRecordsToDelete);

            OnBeforePersist(unidrsTuple?.Item1, unidrsTuple?.Item2);

            // Counts are taken after reconciliation, so they match the sets passed to
            // PersistImplementation rather than the raw input.
            if (PersistenceKind == PersistenceKind.Remediate)
            {
                RemediationAddedUnidrsCount = unidrRecordsToAdd.Count;
                RemediationRemovedUnidrsCount = unidrRecordsToDelete.Count;
            }

            PersistImplementation(unidrRecordsToAdd, unidrRecordsToDelete);

            OnAfterPersist(unidrsTuple?.Item1, unidrsTuple?.Item2);
        }

        /// <summary>
        /// The relationship id is not carried by UnidrInfo; the qualifier maps the query item id to
        /// it.
        /// </summary>
        private UnidrRecord CastUnidrInfoToUnidrRecord(UnidrInfo unidrInfo)
        {
            return new UnidrRecord(
                unidrInfo.RootId,
                unidrInfo.QualifiedItem.ItemId,
                _qualifier.GetDerivedRelationshipId(unidrInfo.QualifiedItem.QueryItemId));
        }

        private void OnBeforePersist(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete)
        {
             OnPersist(RelationshipFamilyEventType.OnBeforePersistRelationships, unidrInfosToAdd, unidrInfosToDelete);
        }

        private void OnAfterPersist(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete)
        {
            OnPersist(RelationshipFamilyEventType.OnAfterPersistRelationships, unidrInfosToAdd, unidrInfosToDelete);
        }

        /// <summary>
        /// For each family the subclass returns, narrows the add and delete sets to records whose
        /// RelationshipId is one of the family's relationships, then runs that family's handlers. A
        /// null set stays null instead of becoming empty.
        /// </summary>
        private void OnPersist(RelationshipFamilyEventType relationshipFamilyEventType, HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete)
        {
            var relationshipFamilies = GetRelationshipFamilies();

            foreach (var relationshipFamily in relationshipFamilies)
            {
                // Deferred query, re-enumerated for every record tested below.
                var relationshipIds = relationshipFamily.FamilyElements
                                                        .Select(fe => fe.Relationship.Id);

                var uniDrsToAdd = unidrInfosToAdd?.Where(u => relationshipIds.Contains(u.RelationshipId));
                var uniDrsToDelete = unidrInfosToDelete?.Where(u => relationshipIds.Contains(u.RelationshipId));

                ExecuteRelationshipFamilyEvents(relationshipFamilyEventType, relationshipFamily, uniDrsToAdd, uniDrsToDelete);
            }
        }

        private void ExecuteRelationshipFamilyEvents(
                RelationshipFamilyEventType relationshipFamilyEventType,
                RelationshipFamily drf,
                IEnumerable<UnidrRecord> uniDrsToAdd,
                IEnumerable<UnidrRecord> uniDrsToDelete)
        {
            // Only handlers registered for the requested event type run; a family with none
            // returns before item changes or relationship lists are built.
            var drfHandlers = drf.RelationshipFamilyEventHandlers.Where(e => e.RelationshipFamilyEventType == relationshipFamilyEventType).ToArray();
            if (!drfHandlers.Any())
            {
                return;
            }

            var drfItemTypeIds = drf.QueryItems.Select(qi => qi.ItemTypeId);
            // An item change belongs to the family when its item type matches the item type of any
            // of the family's query items.
            var drfItemChanges = _allItemChanges.Where(ic => drfItemTypeIds.Contains(ic.ItemTypeId)).ToArray();

            var newRelationships = CastUnidrRecordToUnidrRelationship(uniDrsToAdd);
            var obsoleteRelationships = CastUnidrRecordToUnidrRelationship(uniDrsToDelete);

            if (!IsCallEventHandlers(newRelationships, obsoleteRelationships, drfItemChanges))
            {
                return;
            }

            var systemTemporaryRelationshipsInfo = GetSystemTemporaryRelationshipsInfo();

            // Handlers run by SortOrder, with ties broken by Id, so the order is the same on every
            // call.
            foreach (var drfHandler in drfHandlers.OrderBy(e => e.SortOrder).ThenBy(e => e.Id))
            {
                // Rebuilt for each handler from the item type cache; each family relationship is
                // described by its id plus the name and EnforceDiscovery flag of its destination
                // item type.
                var drfRelationshipsInfo = drf.FamilyElements
                    .Select(fe =>
                    {
                        var relationshipItemType = _cacheItemType.GetItemType(CriteriaType.Id, fe.Relationship.DestinationItemTypeId);
                        return new DerivedRelationshipInfo(fe.Relationship.Id, relationshipItemType.Name, relationshipItemType.EnforceDiscovery);
                    })
                    .ToArray();

                var eventArgs = new PersistRelationshipsEventArgs(
                    new DerivedRelationshipFamilyInfo(
                        drf.Id,
                        drfRelationshipsInfo),
                        PersistenceKind,
                        newRelationships,
                        obsoleteRelationships,
                        systemTemporaryRelationshipsInfo,
                        drfHandler.EventData,
                        drfItemChanges.Select(Cast));

                var methodId = drfHandler.EventHandlerId;
                var method = _methodEvaluator.CacheMethod.GetMethodInfo(methodId);
                // The handler method is looked up by id and executed with empty XML documents, no
                // event-specific data and permission checks set to None, so the event arguments
                // are its only input.
                _methodEvaluator.ExecuteMethod(method, new System.Xml.XmlDocument(), new System.Xml.XmlDocument(), Aras.Server.Core.Abstractions.Internal.EventSpecificData.None, eventArgs, Aras.IOME.CheckPermissionsMode.None);
            }
        }

        /// <summary>
        /// Matching ignores case. Any text that is not an enum name, null included, becomes
        /// None.
        /// </summary>
        internal static Action CastAction(string coreAction)
        {
            // Enum.TryParse also accepts numeric text, so a string such as "3" yields that numeric
            // value even when no member has it.
            if (!Enum.TryParse(coreAction, true, out Action drfAction))
            {
                return Action.None;
            }

            return drfAction;
        }

        /// <summary>
        /// Null input gives null rather than an empty list, which is how a missing add or delete
        /// set reaches the handlers.
        /// </summary>
        private static List<UnidrRelationship> CastUnidrRecordToUnidrRelationship(IEnumerable<UnidrRecord> uniDrs)
        {
            if (uniDrs == null)
            {
                return null;
            }

            return uniDrs.Select(i => new UnidrRelationship
            {
                DepartureId = i.DepartureId,
                DestinationId = i.DestinationId,
                DerivedRelationshipId = i.RelationshipId,
            }).ToList();
        }

        private Api.ItemChange Cast(ItemChange ic)
        {
            var action = CastAction(ic.Action);

            // Anything other than Granted becomes Revoked.
            var identityIds = new Dictionary<string, IdentityGrant>(ic.UserIdentityGrantedIds.Count);
            foreach (var pair in ic.UserIdentityGrantedIds)
            {
                identityIds.Add(
                    pair.Key,
                    pair.Value == Server.Security.IdentityGrant.Granted ? IdentityGrant.Granted : IdentityGrant.Revoked);
            }

            // The public ItemChange carries the item type name looked up from the cache, not its
            // id.
            var itemType = _cacheItemType.GetItemType(CriteriaType.Id, ic.ItemTypeId);

            // Initial identity ids pass through unchanged; only the granted ids are converted.
            return new Api.ItemChange(
                ic.ItemId,
                itemType.Name,
                action,
                ic.UserIdentityInitialIds,
                identityIds);
        }
    }
}
