/*
 * Request record with no declared result, carrying a single workflow path.
 */
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running;

public sealed record RunThroughPath(
  WorkflowProcessPath Path
) : IAction;
