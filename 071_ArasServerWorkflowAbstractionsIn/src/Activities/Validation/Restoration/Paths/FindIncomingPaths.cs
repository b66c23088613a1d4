/*
 * Request carrying one activity and the validation context, typed to return a list of paths
 * treated as incoming.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Paths;

public sealed record FindIncomingPaths(WorkflowProcessActivity Activity, WorkflowProcessValidation ProcessValidation)
    : IAction<List<WorkflowProcessPath>>;
