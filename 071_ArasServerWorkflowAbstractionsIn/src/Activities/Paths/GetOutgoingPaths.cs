using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;

/// <summary>
/// Gets outgoing paths of the specified activity.
/// </summary>
/// <param name="ActivityId">Active activity identifier (e.g. Activity or Start Activity).</param>
public sealed record GetOutgoingPaths(string ActivityId) : IAction<WorkflowProcessPath[]?>;
