/*
 * Request pairing a list of activities with the validation context, typed to return the list of
 * WorkflowProcessPath objects that serve as restoration paths.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration;

public sealed record CloneActivitiesAndGetRestorationPaths(
    List<WorkflowProcessActivity> Activities,
    WorkflowProcessValidation ProcessValidation) : IAction<List<WorkflowProcessPath>>;
