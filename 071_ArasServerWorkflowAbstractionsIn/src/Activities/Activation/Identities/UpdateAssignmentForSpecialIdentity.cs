/*
 * A request with no result value that carries one AssignmentInfo, the shape
 * GetAssignmentsForSpecialIdentities returns, together with a SpecialIdentities value.
 */
using Aras.Mediator;

using Aras.Server.Workflow.Abstractions.Internal.Identities;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities;

public sealed record UpdateAssignmentForSpecialIdentity(
  AssignmentInfo Assignment,
  SpecialIdentities specialIdentitiesIds)
  : IAction;
