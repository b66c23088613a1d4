/*
 * Reads the paths that leave the activity and refuses the vote when they cannot be read. The fault
 * is written into the caller's response document and thrown.
 */
using Aras.Server.Workflow.Abstractions.Internal.Activities.Paths;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>The paths leaving the activity voted on; an activity without any cannot be voted on.</summary>
  internal sealed class GetActivityOutgoingPathsHandler(IActionProcessor actionProcessor, IErrorLookup errorLookup) : IActionHandler<GetActivityOutgoingPaths, WorkflowProcessPath[]>
  {
    public WorkflowProcessPath[] Invoke(GetActivityOutgoingPaths action)
    {
      var paths = actionProcessor.Process(new GetOutgoingPaths(action.Activity.Id));
      // Only null is refused; an empty array is returned to the caller as it is.
      if (paths == null)
      {
        var errorMessage = errorLookup.Lookup("EvaluateActivity_FailGetPaths");
        Soap.SetErrorMessage(action.ResponseDom, FaultCodes.Aras_GeneralServerFault, errorMessage, "Workflow: EvaluateActivity: Activity has no outgoing paths");
        throw new InnovatorServerException(action.ResponseDom);
      }

      return paths;
    }
  }
}
