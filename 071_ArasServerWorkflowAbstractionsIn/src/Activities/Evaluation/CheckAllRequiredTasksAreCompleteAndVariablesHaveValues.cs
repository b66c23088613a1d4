/*
 * Carries an activity id and an assignment id as an IAction request that returns no typed result.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record CheckAllRequiredTasksAreCompleteAndVariablesHaveValues(
    string ActivityId,
    string AssignmentId
) : IAction;
