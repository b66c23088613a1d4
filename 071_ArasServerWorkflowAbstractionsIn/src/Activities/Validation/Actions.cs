/*
 * Defines the request objects used when validating a workflow process. Each one is an immutable
 * carrier of inputs that implements a mediator action interface, and the generic argument names
 * its result type. Both restore requests need a WorkflowProcessValidation, and
 * InitializeWorkflowProcessValidation is the request here that is typed to produce one from a
 * WorkflowProcess.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;

public sealed record GetAllPaths(string ProcessId) : IAction<List<WorkflowProcessPath>>;

/// <summary>
/// Takes a whole list of activities plus the shared validation context, and is typed with no result
/// value.
/// </summary>
public sealed class RestoreActivitiesIfRequires(List<WorkflowProcessActivity> fromActivities,
    WorkflowProcessValidation workflowProcessValidation) : IAction
{
    public List<WorkflowProcessActivity> FromActivities { get; } = fromActivities;
    public WorkflowProcessValidation WorkflowProcessValidation { get; } = workflowProcessValidation;
}

public sealed class RestoreActivityIfRequires(
    WorkflowProcessActivity fromActivity,
    WorkflowProcessValidation workflowProcessValidation) : IAction
{
    public WorkflowProcessActivity FromActivity { get; } = fromActivity;
    public WorkflowProcessValidation WorkflowProcessValidation { get; } = workflowProcessValidation;
}

public sealed class InitializeWorkflowProcessValidation(WorkflowProcess workflowProcess)
    : IAction<WorkflowProcessValidation>
{
    public WorkflowProcess WorkflowProcess { get; } = workflowProcess;
}
