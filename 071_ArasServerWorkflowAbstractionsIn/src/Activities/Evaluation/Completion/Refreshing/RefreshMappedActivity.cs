/*
 * Request record with no declared result, carrying an activity id and a process validation.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Refreshing;

public sealed record RefreshMappedActivity(
  string ActivityId,
  WorkflowProcessValidation ProcessValidation
) : IAction;
