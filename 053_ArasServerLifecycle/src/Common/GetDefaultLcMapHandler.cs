/*
 * Picks the default lifecycle map for an item type and classification: it takes the first map id
 * the item type lists for that classification and resolves it through GetLcMapById. It returns
 * null when the item type has no map for the classification.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lifecycle.Abstractions.Internal.Common;

namespace Aras.Server.Lifecycle.Common;

internal sealed class GetDefaultLcMapHandler : IActionHandler<GetDefaultLcMap, LifeCycleMapInfo>
{
    private readonly IActionProcessor _actionProcessor;

    public GetDefaultLcMapHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public LifeCycleMapInfo Invoke(GetDefaultLcMap action)
    {
        var itemTypeInfo = action.itemTypeInfoModel;
        var classification = action.classification;
        var lifecycleMapIds = itemTypeInfo.LCMapIDs.Items(classification);
        
        // Only index 0 is used, so the order of LCMapIDs decides which map is the default.
        if (lifecycleMapIds.Length != 0)
        {
            return _actionProcessor.Process(new GetLcMapById(lifecycleMapIds[0]));
        }

        return null;
    }
}
