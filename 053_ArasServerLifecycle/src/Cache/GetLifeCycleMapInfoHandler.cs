/*
 * Builds a LifeCycleMapInfo for one map id from the id, name and start_state columns of
 * LIFE_CYCLE_MAP, read with cache-query isolation hints. The start state is then resolved through
 * ICacheLifecycle, so the returned map carries a full state object as well as its raw id.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lifecycle.Abstractions.Internal.Cache;

namespace Aras.Server.Lifecycle.Cache;

internal sealed class GetLifeCycleMapInfoHandler : IActionHandler<GetLifeCycleMapInfo, LifeCycleMapInfo>
{
    private readonly ICacheLifecycle _cacheLifecycle;
    private readonly IInnovatorDatabase _connection;

    public GetLifeCycleMapInfoHandler(ICacheLifecycle cacheLifecycle, IDatabase database)
    {
        _cacheLifecycle = cacheLifecycle;
        _connection = database.InnDatabase;
    }

    public LifeCycleMapInfo Invoke(GetLifeCycleMapInfo action)
    {
        var id = action.Id;
        var query =
            "\r\nSELECT [id], [name], [start_state]\r\nFROM [LIFE_CYCLE_MAP] " + _connection.GetIsolationLevelSqlHintsForCacheQueries(true) + "\r\nWHERE [id] = @id ";
        
        var param = new InnovatorDBCommandParameterCollection();
        param.Add("@id", InnovatorDataType.Id, id);
        // The values are read straight from the current row, with no Eof check.
        IInnovatorDataSet dataset = _connection.ExecuteSelectCommand(query, param);
        string resultId = dataset.GetValue<string>("id");
        string name = dataset.GetValue<string>("name");
        string startState = dataset.GetValue<string>("start_state");
        var lifeCycleMapInfo = new LifeCycleMapInfo(resultId, name, startState);
            
        // The state info is looked up by StartStateID in the lifecycle cache, which may run
        // GetLifeCycleStateInfoHandler, and the result is stored on StartState.
        lifeCycleMapInfo.StartState = _cacheLifecycle.GetLCSInfo(lifeCycleMapInfo.StartStateID);
        
        return lifeCycleMapInfo;
    }
}
