/*
 * Action message that declares an IInnovatorDataSet result and carries an item type description
 * plus an activity id, both assigned once in the constructor and never validated.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

public sealed class GetActivitiyFieldsToCopyDataSet : IAction<IInnovatorDataSet>
{
    public GetActivitiyFieldsToCopyDataSet(ItemTypeInfo activityItemType, string activityId)
    {
        ActivityItemType = activityItemType;
        ActivityId = activityId;
    }
    public ItemTypeInfo ActivityItemType { get; }

    public string ActivityId { get; }
}
