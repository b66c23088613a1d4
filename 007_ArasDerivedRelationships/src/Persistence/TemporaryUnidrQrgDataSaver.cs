/*
 * Configures the base saver for one item type, together with a map of new item ids keyed by old
 * item ids. It writes nothing itself and supplies no event arguments, because
 * PersistImplementation is empty and PrepareEventArguments returns null. It contributes three
 * things: the relationship families to consider, the temporary-relationship info built from the
 * item type and the map, and a persistence kind chosen by the caller.
 */
using Aras.QueryBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Api;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.Synchronization.Entities;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.DerivedRelationships.Persistence
{
    internal class TemporaryUnidrQrgDataSaver : BaseQrgDataSaver
    {
        private readonly IReadOnlyDictionary<string, string> _newVersionItemIdByOldVersionItemId;
        private readonly string _itemTypeId;

        public TemporaryUnidrQrgDataSaver(
            UnidrRecordProvider unidrRecordProvider,
            IQueryBuilderQualifier qualifier,
            IMethodEvaluator methodEvaluator,
            IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator,
            IReadOnlyDictionary<string, string> newVersionItemIdByOldVersionItemId,
            string itemTypeId,
            ICacheItemType cacheItemType,
            PersistenceKind persistenceKind) : base(
                unidrRecordProvider,
                qualifier,
                methodEvaluator,
                relationshipFamilyInfoAggregator,
                cacheItemType)
        {
            _newVersionItemIdByOldVersionItemId = newVersionItemIdByOldVersionItemId;
            _itemTypeId = itemTypeId;
            PersistenceKind = persistenceKind;
        }

        protected override PersistenceKind PersistenceKind { get; }

        protected override
            Tuple<HashSet<UnidrRecord>, HashSet<UnidrRecord>>
            PrepareEventArguments(
                HashSet<UnidrRecord> unidrInfosToAdd,
                HashSet<UnidrRecord> unidrInfosToDelete)
        {
            return null;
        }

        protected override void PersistImplementation(HashSet<UnidrRecord> unidrInfosToAdd, HashSet<UnidrRecord> unidrInfosToDelete)
        {
        }

        protected override IEnumerable<RelationshipFamily> GetRelationshipFamilies()
        {
            // Keeps persistent families in the Active state where at least one family element's
            // relationship has _itemTypeId as its destination item type; a family whose elements
            // point only at other types is left out.
            return _relationshipFamilyInfoAggregator
                .GetRelationshipFamilies(PersistentType.Persistent)
                .Where(drf =>
                    drf.State.Name == RelationshipFamilyLifeCycleState.Active &&
                    drf.FamilyElements.Select(f => f.Relationship.DestinationItemTypeId).ToList().Contains(_itemTypeId));
        }

        protected override SystemTemporaryRelationshipsInfo GetSystemTemporaryRelationshipsInfo()
        {
            // Both values come straight from the constructor, and the map is passed on as given.
            return new SystemTemporaryRelationshipsInfo(_itemTypeId, _newVersionItemIdByOldVersionItemId);
        }
    }
}
