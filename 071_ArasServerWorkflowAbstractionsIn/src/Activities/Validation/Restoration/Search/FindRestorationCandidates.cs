/*
 * Request taking the source activities and the validation context, typed to return the list of
 * candidate activities.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Search;

public sealed record FindRestorationCandidates(
    List<WorkflowProcessActivity> FromActivities,
    WorkflowProcessValidation ProcessValidation) : IAction<List<WorkflowProcessActivity>>;
