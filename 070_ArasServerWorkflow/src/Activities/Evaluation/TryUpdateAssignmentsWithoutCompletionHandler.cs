using System;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  internal sealed class TryUpdateAssignmentsWithoutCompletionHandler : IActionHandler<TryUpdateAssignmentsWithoutCompletion, bool>
  {
    private readonly IErrorLookup _errorLookup;
    private readonly IActionProcessor _actionProcessor;

    public TryUpdateAssignmentsWithoutCompletionHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor)
    {
      _errorLookup = errorLookup;
      _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Returns true when the vote only saves comments and leaves the assignment open; false means
    /// the caller goes on to complete it.
    /// </summary>
    public bool Invoke(TryUpdateAssignmentsWithoutCompletion action)
    {
      var completeTag = action.CompleteTag;
      var responseDom = action.ResponseDom;
      // A missing complete value is treated as an internal error, not as "0", so a request without
      // it never silently skips completion.
      if (!completeTag.IsSet)
      {
        var errorMessage = _errorLookup.Lookup("EvaluateActivity_InternalError");
        Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault, errorMessage,
          "Workflow: EvaluateActivity: Complete value not found");
        throw new InnovatorServerException(responseDom);
      }

      // Only the exact string "0" counts as "not completing"; any other set value, including "1"
      // or whitespace, returns false.
      if (String.Equals(completeTag.Value, "0", StringComparison.Ordinal))
      {
        _actionProcessor.Process(
          new UpdateAssignmentComments(action.AssignmentId, action.Comments));

        return true;
      }

      return false;
    }
  }
}
