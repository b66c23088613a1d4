/*
 * Looks up delegation information for an activity assignment through a dispatched data-set query
 * and packs the first row into an AssignmentDelegationInfo.
 */
using System.Data;
using Aras.Server.Core;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting
{
  internal sealed class GetDelegateActivityAssigmentHandler : IActionHandler<Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.GetDelegateActivityAssigment, Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.AssignmentDelegationInfo>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetDelegateActivityAssigmentHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.AssignmentDelegationInfo Invoke(Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.GetDelegateActivityAssigment action)
    {
      IInnovatorDataSet rs = _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Delegation.Assignments.Consolidation.Getting.DataAccess.GetDelegateActivityAssigmentDataSet(action.ActivityId, action.AssignmentId, action.DelegateTo, action.IsClosed));

      // No row yields null, so callers must handle that case. Only the first row is read, even if
      // the query returns more.
      if (rs.Eof)
        return null;
      
      // Columns are read by position. Column 0 is the assignment id, column 1 becomes actDlgtCount
      // through the Visual Basic ToInteger conversion, and column 2 becomes
      // manuallyDelegatedByActAdmin as a string.
      string assignmentId = rs.GetValue<string>(0);
      int actDlgtCount = Conversions.ToInteger(rs[1]);
      string manuallyDelegatedByActAdmin = rs.GetValue<string>(2);

      return new(assignmentId, actDlgtCount, manuallyDelegatedByActAdmin);
    }
  }
}
