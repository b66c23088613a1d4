/*
 * Action message expecting an IInnovatorDataSet, carrying the given item type description and an
 * activity id as get-only values.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

public sealed class GetAssignmentsToCopyDataSet : IAction<IInnovatorDataSet>
{
    /// <summary>
    /// No checks are made, so null or empty arguments are stored as passed.
    /// </summary>
    public GetAssignmentsToCopyDataSet(ItemTypeInfo activityAssignmentItType, string activityId)
    {
        ActivityAssignmentItType = activityAssignmentItType;
        ActivityId = activityId;
    }

    public ItemTypeInfo ActivityAssignmentItType { get; }

    public string ActivityId { get; }
}
