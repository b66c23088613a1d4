/*
 * Action message expecting an IInnovatorDataSet back, built from an item type description and an
 * activity id, with the same shape as the field and assignment queries.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning.DataAccess;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

/// <summary>
/// The IAction type argument names the result type, which the result-less cloning messages lack.
/// </summary>
public sealed class GetActivityEmailsToCopyDataSet : IAction<IInnovatorDataSet>
{
    public GetActivityEmailsToCopyDataSet(ItemTypeInfo activityEmailItemType, string activityId)
    {
        ActivityEmailItemType = activityEmailItemType;
        ActivityId = activityId;
    }

    public ItemTypeInfo ActivityEmailItemType { get; }

    public string ActivityId { get; }
}
