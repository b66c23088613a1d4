/*
 * Defines two path-cloning requests that take the same three inputs: a path, a source activity id
 * and a related activity id. Each is typed to return a string. Because they differ only by type,
 * the faked-permissions variant can be dispatched on its own.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;

public sealed class ClonePath(WorkflowProcessPath path, string sourceActivityId, string relatedActivityId)
    : IAction<string>
{
    public WorkflowProcessPath Path { get; } = path;
    public string SourceActivityId { get; } = sourceActivityId;
    public string RelatedActivityId { get; } = relatedActivityId;
}

/// <summary>
/// Same shape as ClonePath; only the type tells the two requests apart.
/// </summary>
public sealed class ClonePathWithPermissionsFaked(
    WorkflowProcessPath path,
    string sourceActivityId,
    string relatedActivityId)
    : IAction<string>
{
    public WorkflowProcessPath Path { get; } = path;
    public string SourceActivityId { get; } = sourceActivityId;
    public string RelatedActivityId { get; } = relatedActivityId;
}
