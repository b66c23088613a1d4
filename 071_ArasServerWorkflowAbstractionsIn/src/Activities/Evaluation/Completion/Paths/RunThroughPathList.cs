/*
 * Request class carrying a list of workflow paths, with no declared result type.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths;

public sealed class RunThroughPathList(List<WorkflowProcessPath> pathList) : IAction
{
  /// <summary>
  /// Keeps the caller's list reference, not a copy.
  /// </summary>
  public List<WorkflowProcessPath> PathList { get; }=pathList;
}
