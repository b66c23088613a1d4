/*
 * Runs a single path in three dispatched steps: the pre methods, then completing the path by its
 * id, then the post methods.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths.Running
{
  internal sealed class RunThroughPathHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.RunThroughPath>
  {
    private readonly IActionProcessor _actionProcessor;

    public RunThroughPathHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.RunThroughPath action)
    {
      WorkflowProcessPath path = action.Path;
      _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethods(path, Abstractions.Internal.TypeOfWorkflowMapPathMethod.Pre));
      // Completion sits between the two method sets, so pre methods run before the path is
      // completed and post methods after. A failing pre method throws before the path is
      // completed.
      _actionProcessor.Process(new Abstractions.Internal.Activities.Paths.CompletePaths(new[] { path.Id }));
      _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethods(path, Abstractions.Internal.TypeOfWorkflowMapPathMethod.Post));
    }
  }
}
