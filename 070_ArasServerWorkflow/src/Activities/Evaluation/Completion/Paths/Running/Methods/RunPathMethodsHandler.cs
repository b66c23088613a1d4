/*
 * Runs every pre or post method of one path in sequence. It fetches the method names, then
 * dispatches RunPathMethod for each name with the path's related id.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths.Running.Methods
{
  internal sealed class RunPathMethodsHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethods>
  {
    private readonly IActionProcessor _actionProcessor;

    public RunPathMethodsHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethods action)
    {
      WorkflowProcessPath path = action.Path;
      IEnumerable<string> methods = _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.GetWorkflowProcessPathMethodsNames(path.Id, action.MethodType));
      // A null name list means the path has no methods of this type, so no documents are created
      // and nothing runs.
      if (methods == null)
        return;

      // The same two documents serve every method of the path: the request is reloaded for each
      // method, and the response document is passed on unchanged. A failing method throws, so the
      // remaining ones do not run.
      XmlDocument tmpDom = BaseXml.CreateNewXMLDocument();
      XmlDocument responseDom = BaseXml.CreateNewXMLDocument();
      foreach (string methodName in methods)
      {
        _actionProcessor.Process(new Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethod(path.RelatedId, methodName, tmpDom, responseDom));
      }
    }
  }
}
