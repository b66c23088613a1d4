/*
 * Fetches the activity being voted on and refuses it when it is missing or not active. The error
 * is written into the caller's response document, which is then thrown as an
 * InnovatorServerException.
 */
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation
{
  /// <summary>Loads the activity voted on; one that is missing or not active is refused.</summary>
  internal sealed class GetActiveActivityHandler(IActionProcessor actionProcessor, IErrorLookup errorLookup) : IActionHandler<GetActiveActivity, WorkflowProcessActivity>
  {
    public WorkflowProcessActivity Invoke(GetActiveActivity action)
    {
      var activity = actionProcessor.Process(new GetActivity(action.ActivityId));
      // A missing activity and an inactive one give the same error.
      if (activity == null || !activity.IsActive)
      {
        var errorMessage = errorLookup.Lookup("EvaluateActivity_ActivityNotActive");
        // Writes into the response document passed with the action, so the caller's DOM carries
        // the fault.
        Soap.SetErrorMessage(action.ResponseDom, FaultCodes.Aras_GeneralServerFault, errorMessage, "Workflow: EvaluateActivity: Activity is not active");
        throw new InnovatorServerException(action.ResponseDom);
      }

      return activity;
    }
  }
}
