/*
 * Request that returns an identity id string for an activity within its workflow process.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation;

public sealed record GetEscalateToIdentityId(WorkflowProcessActivity Activity, WorkflowProcess WorkflowProcess) : IAction<string>;
