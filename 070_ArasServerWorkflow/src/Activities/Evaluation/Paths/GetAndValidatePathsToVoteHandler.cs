using System.Collections.Generic;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Paths
{
  internal sealed class GetAndValidatePathsToVoteHandler : IActionHandler<GetAndValidatePathsToVote, List<WorkflowProcessPath>>
  {
    private readonly IErrorLookup _errorLookup;

    public GetAndValidatePathsToVoteHandler(IErrorLookup errorLookup)
    {
      _errorLookup = errorLookup;
    }

    /// <summary>
    /// Maps each requested path to the outgoing paths it equals, without duplicates; throws on the
    /// first one that matches none.
    /// </summary>
    public List<WorkflowProcessPath> Invoke(GetAndValidatePathsToVote action)
    {
      var outgoingPaths = action.OutgoingPaths;
      // Capacity is based on the outgoing paths because the result can never hold more than those.
      var targetPaths = new List<WorkflowProcessPath>(outgoingPaths.Length);
      var pathsList = action.EvaluateActivityArgs.PathsList;

      for (var i = 0; i < pathsList.Length; i++)
      {
        var path = pathsList[i];
        var pathFound = false;

        foreach (var pathInfo in outgoingPaths.Where(pathInfo => path.Equals(pathInfo)))
        {
          // The same path named twice in the request is still voted only once.
          if (!targetPaths.Contains(pathInfo))
            targetPaths.Add(pathInfo);
          pathFound = true;
        }

        if (!pathFound)
        {
          Soap.SetErrorMessage(action.ResponseDom, FaultCodes.Aras_GeneralServerFault,
              _errorLookup.Lookup("EvaluateActivity_PathNotBelongToActivity"));
          throw new InnovatorServerException(action.ResponseDom);
        }
      }

      return targetPaths;
    }
  }
}
