/*
 * Immutable record holding eleven strings that describe an assigned activity, its item, assignee,
 * workflow and lock holder.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;

/// <summary>
/// Sealed positional record, so equality compares all eleven values.
/// </summary>
public sealed record AssignedActivityInfo(
    string Id,
    string ItemTypeId,
    string ItemId,
    string ItemTypeName,
    string ItemTypeIcon,
    string Assignee,
    string AssignmentId,
    string WorkflowId,
    string WorkflowName,
    string LockedById,
    string LockedByKeyedName
);
