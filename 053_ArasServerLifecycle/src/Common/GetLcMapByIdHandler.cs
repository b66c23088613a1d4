/*
 * Resolves a lifecycle map by id by delegating directly to ICacheLifecycle.GetLcMap, so the map
 * comes from the lifecycle cache rather than a direct query.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Common;

namespace Aras.Server.Lifecycle.Common;

internal sealed class GetLcMapByIdHandler : IActionHandler<GetLcMapById, LifeCycleMapInfo>
{
    private readonly ICacheLifecycle _cacheLifecycle;

    public GetLcMapByIdHandler(ICacheLifecycle cacheLifecycle)
    {
        _cacheLifecycle = cacheLifecycle;
    }

    public LifeCycleMapInfo Invoke(GetLcMapById action)
    {
        var id = action.Id;

        return _cacheLifecycle.GetLcMap(id);
    }
}
