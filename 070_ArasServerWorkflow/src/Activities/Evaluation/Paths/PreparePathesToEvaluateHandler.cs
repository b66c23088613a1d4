using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Paths
{
  internal sealed class PreparePathesToEvaluateHandler : IActionHandler<PreparePathesToEvaluate, (List<WorkflowProcessPath> pathsToVote, PathArg commentsPath)>
  {
    private readonly IActionProcessor _actionProcessor;
    private readonly IErrorLookup _errorLookup;

    public PreparePathesToEvaluateHandler(IActionProcessor actionProcessor, IErrorLookup errorLookup)
    {
      _actionProcessor = actionProcessor;
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// Returns the paths to vote on and the path whose context (comments, kind) drives the
    /// evaluation.
    /// </summary>
    public (List<WorkflowProcessPath> pathsToVote, PathArg commentsPath) Invoke(PreparePathesToEvaluate action)
    {
      var evaluateActivityArgs = action.EvaluateActivityArgs;
      var pathsList = evaluateActivityArgs.PathsList;

      // An empty path list is rejected before anything else is checked.
      if (pathsList.Length == 0)
      {
        var responseDom = BaseXml.CreateNewXMLDocument();
        Soap.SetErrorMessage(responseDom, FaultCodes.Aras_GeneralServerFault,
          _errorLookup.Lookup("EvaluateActivity_PathNotSpecified"),
          "Workflow: EvaluateActivity: At least one path have to be specified");
        throw new InnovatorServerException(responseDom);
      }

      var actionResponseDom = action.ResponseDom;
      List<WorkflowProcessPath> pathsToVote = null;

      // A delegate, refuse or escalation path takes the special route; only the first such path
      // found is used as the context.
      var pathContext = pathsList.FirstOrDefault(p => p.IsDelegate || p.IsRefuse || p.IsEscalation);

      if (pathContext != null)
      {
        _actionProcessor.Process(new ValidateDelegateRefuseEscalatePathContext(evaluateActivityArgs, pathContext,
          actionResponseDom));
        // Special paths produce no paths to vote on, so the caller handles them by refusing,
        // delegating or escalating rather than completing.
        pathsToVote = new List<WorkflowProcessPath>();
      }
      else
      {
        pathsToVote =
          _actionProcessor.Process(new GetAndValidatePathsToVote(evaluateActivityArgs, action.OutgoingPaths,
            actionResponseDom));
        // For ordinary votes the last requested path supplies the context.
        pathContext = pathsList[pathsList.Length - 1];
      }

      return (pathsToVote, pathContext);
    }
  }
}
