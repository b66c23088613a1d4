/*
 * Reads the voting weight and required flag of an assignment from a dispatched data-set query and
 * returns them as a pair.
 */
using System.Data.Common;
using Aras.Mediator;
using Microsoft.VisualBasic.CompilerServices;

using SvrCoreAbstractionsInternal = Aras.Server.Core.Abstractions.Internal;
using EvaluationDelegation = Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Delegation;

namespace Aras.Server.Workflow.Activities.Evaluation.Delegation.Assignments.Adding.Getting
{
  internal sealed class GetNewAssignmentInfoHandler : IActionHandler<EvaluationDelegation.Assignments.Adding.Getting.GetNewAssignmentInfo, (object votingWeight, bool isRequired)>
  {
    private readonly IActionProcessor _actionProcessor;

    public GetNewAssignmentInfoHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public (object votingWeight, bool isRequired) Invoke(EvaluationDelegation.Assignments.Adding.Getting.GetNewAssignmentInfo action)
    {
      SvrCoreAbstractionsInternal.IInnovatorDataSet rs = _actionProcessor.Process(new EvaluationDelegation.Assignments.Adding.Getting.DataAccess.GetNewAssignmentInfoDataSet(action.AssignmentId));
      // Column 0 is returned as the raw object. Column 1 goes through the Visual Basic ToBoolean
      // conversion. The second indexer arguments are null and false.
      return (rs[0, null], Conversions.ToBoolean(rs[1, false]));
    }
  }
}
