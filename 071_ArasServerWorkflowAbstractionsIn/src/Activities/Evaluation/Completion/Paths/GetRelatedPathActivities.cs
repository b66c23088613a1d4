/*
 * Request record carrying workflow paths plus a process validation; its declared result is a list
 * of workflow activities.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths;

public sealed record GetRelatedPathActivities(
  List<WorkflowProcessPath> PathList,
  WorkflowProcessValidation ProcessValidation
) : IAction<List<WorkflowProcessActivity>>;
