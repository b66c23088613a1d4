/*
 * Finds the IDs of the departure items that belong to one relationship family. Ask looks up the
 * persistent family by ID through the aggregator. ExecuteFetchDepartureIds then builds a reduced
 * copy of the family's query definition that selects only the id property. It runs that copy
 * through the query builder with permissions ignored and reads the collected IDs back from a
 * SelectDepartureIdsFormatter. An unknown family yields an empty list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using QueryItem = Aras.QueryBuilder.QueryItem;

namespace Aras.DerivedRelationships;

/// <summary>
/// Provides a query to find departure item IDs by relationship family ID.
/// </summary>
internal sealed class FindDepartureIdsByRelationshipFamilyIdQuery : IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>>
{
	private readonly IRelationshipFamilyInfoAggregator _relationshipFamilyInfoAggregator;
	private readonly QueryBuilderExecuteMethod _queryBuilderExecuteMethod;
	private readonly IInnovatorVariables _variables;

	public FindDepartureIdsByRelationshipFamilyIdQuery(IRelationshipFamilyInfoAggregator relationshipFamilyInfoAggregator, QueryBuilderExecuteMethod queryBuilderExecuteMethod, IInnovatorVariables variables)
	{
		_relationshipFamilyInfoAggregator = relationshipFamilyInfoAggregator;
		_queryBuilderExecuteMethod = queryBuilderExecuteMethod;
		_variables = variables;
	}

	public IReadOnlyCollection<string> Ask(FindDepartureIdsByRelationshipFamilyIdContext context)
	{
		if (context == null)
		{
			throw new ArgumentNullException(nameof(context));
		}

		// Only the families returned for PersistentType.Persistent are searched. Any ID not found
		// among them ends in the empty result below.
		RelationshipFamily? relationshipFamily = _relationshipFamilyInfoAggregator.GetRelationshipFamilies(PersistentType.Persistent).FirstOrDefault(f => f.Id == context.RelationshipFamilyId);
		if (relationshipFamily == null)
		{
			return Enumerable.Empty<string>().ToList();
		}

		DrQueryDefinition queryDefinition = relationshipFamily.QueryDefinition;
		IReadOnlyCollection<string> departureItemIds = ExecuteFetchDepartureIds(queryDefinition);

		return departureItemIds;
	}

	private IReadOnlyCollection<string> ExecuteFetchDepartureIds(QueryDefinition queryDefinition)
	{
		QueryDefinition departureIdsOnlyQueryDefinition = CreateDepartureIdsOnlyQueryDefinition(queryDefinition);
		var queryVariableStorage = new VariableStorage();
		// The same VariableStorage instance goes to the get-item creation and to the execute call,
		// so both work over one set of query variables. The formatter fills DepartureIds during
		// execution, which is why it is read only after ExecuteAndIgnorePermissions returns.
		var selectDepartureIdsFormatter = new SelectDepartureIdsFormatter(_queryBuilderExecuteMethod.CreateGetItem(queryVariableStorage, out _, true));
		_queryBuilderExecuteMethod.ExecuteAndIgnorePermissions(departureIdsOnlyQueryDefinition, selectDepartureIdsFormatter, queryVariableStorage, _variables);

		return selectDepartureIdsFormatter.DepartureIds;
	}

	private static QueryDefinition CreateDepartureIdsOnlyQueryDefinition(QueryDefinition queryDefinition)
	{
		QueryItem queryItem = queryDefinition.QueryItem;
		// A new QueryDefinition and QueryItem are built instead of editing the given one, so the
		// family's own definition keeps its select list. Alias, item type, available properties,
		// reference ID and condition are carried over, which keeps the same filtering.
		var departureIdsOnlyQueryDefinition = new QueryDefinition
		{
			QueryItem = new QueryItem
			{
				Alias = queryItem.Alias,
				ItemTypeId = queryItem.ItemTypeId,
				AvailableProperties = queryItem.AvailableProperties,
				RefId = queryItem.RefId,
				Condition = queryItem.Condition
			}
		};
		// The select list is replaced by a single id property whose QueryItem points back at the
		// new item, so the query returns only item IDs.
		departureIdsOnlyQueryDefinition.QueryItem.SelectProperties = new HashSet<QueryItemProperty>
		{
			new() { Name = "id", QueryItem = departureIdsOnlyQueryDefinition.QueryItem }
		};

		return departureIdsOnlyQueryDefinition;
	}
}
