/*
 * Answers metadata questions about persistent relationship families taken from an injected
 * aggregator. Two lazily built sets hold the item type ids used by query items of families in the
 * Active and in the Persisting state; each is computed on first access and then reused.
 * IsAllConditionedPropertiesImmutable walks the query builder definitions around each query item
 * of an item type, collects the property names their conditions touch, and caches per item type
 * whether all of them lie in a fixed list.
 */
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.DerivedRelationships.BusinessLogic;
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships
{
	internal class MetadataHelper
	{
		private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;

		/// <summary>
		/// Keyed by item type id only, so the first answer is kept for later calls even when a
		/// different qualifier is passed.
		/// </summary>
		private readonly Dictionary<string, bool> _isAllConditionedPropertiesImmutableByItemTypeId;

		internal readonly Lazy<HashSet<string>> ItemTypeIdsUnderActiveFamilies;
		internal readonly Lazy<HashSet<string>> ItemTypeIdsUnderPersistingFamilies;

		internal MetadataHelper(IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator)
		{
			_isAllConditionedPropertiesImmutableByItemTypeId = new Dictionary<string, bool>();

			_relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
			ItemTypeIdsUnderActiveFamilies = new Lazy<HashSet<string>>(() => new HashSet<string>(
				GetActivePersistentRelationshipFamilies().Value.SelectMany(x => x.QueryItems).Select(qi => qi.ItemTypeId).Distinct()));
			ItemTypeIdsUnderPersistingFamilies = new Lazy<HashSet<string>>(() => new HashSet<string>(
				_relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent)
				.Where(f => f.State?.Name == RelationshipFamilyLifeCycleState.Persisting)
				.SelectMany(x => x.QueryItems).Select(qi => qi.ItemTypeId).Distinct()));
		}

		/// <summary>
		/// Each call returns a new Lazy, so its Value queries the aggregator again; only the two
		/// sets built in the constructor are reused.
		/// </summary>
		internal Lazy<IEnumerable<RelationshipFamily>> GetActivePersistentRelationshipFamilies()
		{
			return new Lazy<IEnumerable<RelationshipFamily>>(() =>
				_relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent)
				.Where(f => f.State?.Name == RelationshipFamilyLifeCycleState.Active));
		}

		internal Lazy<IEnumerable<RelationshipFamily>> GetRelationshipFamilyById(string id)
		{
			return new Lazy<IEnumerable<RelationshipFamily>>(() =>
				_relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent)
				.Where(f => f.Id == id));
		}

		internal bool IsAllConditionedPropertiesImmutable(string itemTypeId, QueryBuilderQualifier qbQualifier)
		{
			if (!_isAllConditionedPropertiesImmutableByItemTypeId.ContainsKey(itemTypeId))
			{
				string[] result = GetConditionedPropertyNames(itemTypeId, qbQualifier);
				// Examples: conditions on id and source_id give true; a condition on name gives
				// false; no conditions at all give an empty array and so true.
				string[] permissibleProperties = { "id", "config_id", "created_on", "created_by_id", "source_id" };
				bool isAllConditionedPropertiesImmutable = !result.Except(permissibleProperties).Any();
				_isAllConditionedPropertiesImmutableByItemTypeId[itemTypeId] = isAllConditionedPropertiesImmutable;
			}
			return _isAllConditionedPropertiesImmutableByItemTypeId[itemTypeId];
		}

		private static string[] GetConditionedPropertyNames(string itemTypeId, QueryBuilderQualifier qbQualifier)
		{
			// The same one-name select list is passed to every query definition request below.
			var propertyNames = new[] { "fake_id" };

			var itemIds = qbQualifier.GetQueryItemIds(itemTypeId);

			var conditionVisitor = new QueryBuilderConditionVisitor();

			foreach (string itemId in itemIds)
			{
				QueryDefinition queryDefinition;

				// A departure item is visited through its departure definition, any other item
				// through its predecessors definition, which can be null; every item's successors
				// definition, when present, is visited too.
				if (qbQualifier.IsDeparture(itemId))
				{
					queryDefinition = qbQualifier.GetDepartureQueryDefinition(propertyNames, itemId);
					VisitConditions(queryDefinition, conditionVisitor);
				}
				else
				{
					queryDefinition = qbQualifier.GetPredecessorsQueryDefinition(propertyNames, itemId);
					if (queryDefinition != null)
					{
						VisitConditions(queryDefinition, conditionVisitor);
					}
				}

				queryDefinition = qbQualifier.GetSuccessorsQueryDefinition(propertyNames, itemId);
				if (queryDefinition != null)
				{
					VisitConditions(queryDefinition, conditionVisitor);
				}
			}

			// The visitor records names for every item type it meets; only those under the
			// requested item type id are returned.
			return conditionVisitor.VisitedPropertyNamesByItemTypeId.ContainsKey(itemTypeId) ?
				conditionVisitor.VisitedPropertyNamesByItemTypeId[itemTypeId].ToArray() : new string[] { };
		}

		private static void VisitConditions(QueryDefinition qd, QueryBuilderConditionVisitor conditionVisitor)
		{
			// Visits the query item's own condition, then the condition of each incoming and each
			// outgoing reference.
			var ce = qd.QueryItem.Condition;
			if (ce != null)
			{
				ce.Accept(conditionVisitor);
			}
			if (qd.QueryItem.IncomingReferences != null)
			{
				foreach (var qr in qd.QueryItem.IncomingReferences)
				{
					qr.Condition.Accept(conditionVisitor);
				}
			}
			if (qd.QueryItem.OutgoingReferences != null)
			{
				foreach (var qr in qd.QueryItem.OutgoingReferences)
				{
					qr.Condition.Accept(conditionVisitor);
				}
			}
		}
	}
}
