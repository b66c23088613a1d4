/*
 * Request record with the same four fields as GetDelegateActivityAssigmentDataSet, but declaring
 * an AssignmentDelegationInfo result.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting;

public sealed record GetDelegateActivityAssigment(
  string ActivityId,
  string AssignmentId,
  string DelegateTo,
  bool IsClosed
) : IAction<AssignmentDelegationInfo>;
