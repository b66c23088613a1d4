/*
 * Loads one Activity item by id straight from the database and turns the returned row set into a
 * WorkflowProcessActivity.
 */
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;

namespace Aras.Server.Workflow.Activities;

internal sealed class GetActivityHandler : Mediator.IActionHandler<GetActivity, WorkflowProcessActivity>
{
    private readonly ICacheItemType _cacheItemType;
    private readonly IGetItem _getItem;
    private readonly IErrorLookup _errorLookup;

    public GetActivityHandler(ICacheItemType cacheItemType, IGetItem getItem, IErrorLookup errorLookup)
    {
        _cacheItemType = cacheItemType;
        _getItem = getItem;
        _errorLookup = errorLookup;
    }

    public WorkflowProcessActivity Invoke(GetActivity action)
    {
        // Looks up the Activity item type by name in the cache to get the metadata the database
        // read needs.
        var databaseInfo = _cacheItemType.GetItemType(CriteriaType.Name, "Activity");
        // Only these columns are fetched, filtered on id, so no other activity property is
        // available to ParseFromDataSet from this read.
        var activityData = _getItem.GetItemInfoFromDatabase(
            databaseInfo,
            [
                "state",
                "subflow",
                "managed_by_id",
                "wait_for_all_votes",
                "wait_for_all_inputs",
                "can_delegate",
                "can_refuse",
                "is_start",
                "escalate_to",
                "is_end",
                "is_auto",
                "name",
                "id"
            ],
            new ItemCriteria(_errorLookup, "id", action.ActivityId)
        );
        return WorkflowProcessActivityHelper.ParseFromDataSet(activityData);
    }
}
