/*
 * Runs a list of workflow paths one after another by dispatching one RunThroughPath action per
 * path, in list order.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths
{
  internal sealed class RunThroughPathListHandler : IActionHandler<Abstractions.Internal.Activities.Evaluation.Completion.Paths.RunThroughPathList>
  {
    private readonly IActionProcessor _actionProcessor;

    public RunThroughPathListHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.RunThroughPathList action)
    {
      RunThroughPathList(action.PathList);
    }

    private void RunThroughPathList(List<WorkflowProcessPath> pathList)
    {
      // A null list runs nothing. A path whose run throws ends the loop, so later paths in the
      // list are not run.
      if (pathList != null)
      {
        foreach (WorkflowProcessPath path in pathList)
        {
          _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.RunThroughPath(path));
        }
      }
    }
  }
}
