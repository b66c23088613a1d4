/*
 * Handles GetLCMapsList by reading the RELATED_ID values of the ITEMTYPE_LIFE_CYCLE rows whose
 * SOURCE_ID equals the action's SourceId. Each id is resolved into a LifeCycleMapInfo by sending a
 * GetLifeCycleMapInfo action through the action processor, and the results are wrapped in an
 * LCMapsList in row order. If no rows match, the list is empty.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Cache;

namespace Aras.Server.Lifecycle.Cache;

internal sealed class GetLCMapsListHandler : IActionHandler<GetLCMapsList, LCMapsList>
{
    private readonly IInnovatorDatabase _connection;
    private readonly IActionProcessor _actionProcessor;

    public GetLCMapsListHandler(
        IDatabase database,
        IActionProcessor actionProcessor)
    {
        _connection = database.InnDatabase;
        _actionProcessor = actionProcessor;
    }

    public LCMapsList Invoke(GetLCMapsList action)
    {
        // The cache-query isolation hints go between the FROM table and the WHERE clause, so the
        // string keeps its leading and trailing line breaks to keep the SQL tokens apart.
        var selectCommand =
            "\r\nSELECT [RELATED_ID]\r\nFROM [ITEMTYPE_LIFE_CYCLE] " + _connection.GetIsolationLevelSqlHintsForCacheQueries(true) + "\r\nWHERE [SOURCE_ID] = @source_id";
        
        var param = new InnovatorDBCommandParameterCollection();

        param.Add("@source_id", InnovatorDataType.Id, action.SourceId);

        var lcMapsInfoList = new List<LifeCycleMapInfo>(10);
        var dataSet = _connection.ExecuteSelectCommand(selectCommand, param);

        // Each row produces one nested action, so N linked maps cost N further lookups after this
        // query.
        while (!dataSet.Eof)
        {
            lcMapsInfoList.Add(_actionProcessor.Process(new GetLifeCycleMapInfo(dataSet.GetValue<string>("related_id"))));
            dataSet.MoveNext();
        }

        return new LCMapsList(lcMapsInfoList);
    }
}
