/*
 * Request record keyed by activity id, assignment id, delegate-to value and a closed flag; its
 * declared result is an IInnovatorDataSet.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.DataAccess;

public sealed record GetDelegateActivityAssigmentDataSet(
  string ActivityId,
  string AssignmentId,
  string DelegateTo,
  bool IsClosed
) : IAction<IInnovatorDataSet>;
