/*
 * Handles GetLCStatesList by reading the ID of every LIFE_CYCLE_STATE row whose SOURCE_ID equals
 * the action's SourceId. Each id goes through the action processor as a GetLifeCycleStateInfo
 * action, and the returned state infos are collected into an LCStatesList in row order. A source
 * with no states gives an empty list.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Cache;

namespace Aras.Server.Lifecycle.Cache;

internal sealed class GetLCStatesListHandler : IActionHandler<GetLCStatesList, LCStatesList>
{
    private readonly IInnovatorDatabase _connection;
    private readonly IActionProcessor _actionProcessor;

    public GetLCStatesListHandler(IDatabase database, IActionProcessor actionProcessor)
    {
        _connection = database.InnDatabase;
        _actionProcessor = actionProcessor;
    }

    public LCStatesList Invoke(GetLCStatesList action)
    {
        var sourceId = action.SourceId;
        var selectCommand =
            "\r\nSELECT [ID]\r\nFROM [LIFE_CYCLE_STATE] " + _connection.GetIsolationLevelSqlHintsForCacheQueries(true) + "\r\nWHERE [SOURCE_ID] = @source_id";
        
        var param = new InnovatorDBCommandParameterCollection();

        param.Add("@source_id", InnovatorDataType.Id, sourceId);

        var lcsInfoList = new List<LifeCycleStateInfo>();
        var dataSet = _connection.ExecuteSelectCommand(selectCommand, param);

        while (!dataSet.Eof)
        {
            // The column is read as "id" although the SQL selects [ID], which means the data set's
            // name lookup does not depend on case. A null result from the nested handler, for a
            // state it cannot find, is added to the list as is.
            lcsInfoList.Add(_actionProcessor.Process(new GetLifeCycleStateInfo(dataSet.GetValue<string>("id"))));
            dataSet.MoveNext();
        }

        return new LCStatesList(lcsInfoList);
    }
}
