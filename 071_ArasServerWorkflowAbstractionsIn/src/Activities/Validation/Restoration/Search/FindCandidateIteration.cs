/*
 * Request combining a wrapped start activity, the activities already restored and the validation
 * context, typed to return a single activity.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.Restoration.Search;

public sealed record FindCandidateIteration(
    ActivityValidationWrap StartActivity,
    List<WorkflowProcessActivity> RestoredActivities,
    WorkflowProcessValidation ProcessValidation) : IAction<WorkflowProcessActivity>;
