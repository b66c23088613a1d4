/*
 * Loads the relationship rows belonging to a set of source items, grouped by relationship type.
 * The relationship types of the source item type come from the cache, and a single query covering
 * all of them is run through the action processor. Each returned row is put into the bucket of the
 * type at its relship_idx position. Types with no rows are absent from the result.
 */
using System;

using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.ItemStateSetting.RelationshipsHandling;

namespace Aras.Server.Lifecycle.ItemStateSetting.RelationshipsHandling.DataAccess;

internal sealed class GetRelationshipInstancesHandler
    : IActionHandler<GetRelationshipInstances, Dictionary<RelationshipTypeInfo, List<RelationshipInstance>>>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IDatabase _db;
    private readonly IErrorLookup _errorLookup;
    private readonly ICacheRelationshipType _cacheRelationshipType;

    public GetRelationshipInstancesHandler(
        IActionProcessor actionProcessor,
        IDatabase db,
        IErrorLookup errorLookup,
        ICacheRelationshipType cacheRelationshipType)
    {
        _actionProcessor = actionProcessor;
        _db = db;
        _errorLookup = errorLookup;
        _cacheRelationshipType = cacheRelationshipType;
    }

    public Dictionary<RelationshipTypeInfo, List<RelationshipInstance>> Invoke(GetRelationshipInstances action)
    {
        string sourceItemTypeId = action.SourceItemTypeId;
        IList<string> sourceIds = action.SourceIds;
        var result = new Dictionary<RelationshipTypeInfo, List<RelationshipInstance>>();
        List<RelationshipTypeInfo> relTypes = _cacheRelationshipType.GetRelTypesList(sourceItemTypeId, true);
        // No column name is given here; the criteria only carries the source ids for the query.
        var sourceItemsCriteria = new ItemCriteria(_errorLookup, null, sourceIds);

        // With no relationship types there is nothing to query, so an empty dictionary is
        // returned.
        if (relTypes.Count == 0)
        {
            return result;
        }

        IInnovatorDataSet data =
            _actionProcessor.Process<IInnovatorDataSet>(
                new QueryRelationshipInstancesFromDb(
                    relTypes,
                    sourceItemsCriteria));

        while (!data.Eof)
        {
            // relship_idx is a position in relTypes, so the list given to the query and the one
            // indexed here must stay the same object and order; for example, index 2 maps to the
            // third type from the cache.
            int relshipIndx = Convert.ToInt32(data["relship_idx"]);
            RelationshipTypeInfo relType = relTypes[relshipIndx];

            // The first row of a type creates its list; later rows of that type append to it.
            if (!result.TryGetValue(relType, out List<RelationshipInstance> relTypeActions))
            {
                // Capacity is taken from the data set's row count to limit list growth.
                relTypeActions = new List<RelationshipInstance>(data.RowsNumber - 1);
                result[relType] = relTypeActions;
            }

            // The instance is read from the current row before MoveNext advances the cursor.
            relTypeActions.Add(new RelationshipInstance(data));
            data.MoveNext();
        }

        return result;
    }
}
