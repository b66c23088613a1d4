/*
 * Request record with no declared result, carrying a list of workflow paths and a process
 * validation.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Refreshing;

public sealed record RefreshAllRelatedActivites(
  List<WorkflowProcessPath> ListOfPathsToRun,
  WorkflowProcessValidation ProcessValidation
) : IAction;
