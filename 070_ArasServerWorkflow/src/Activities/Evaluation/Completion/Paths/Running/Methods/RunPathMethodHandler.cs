/*
 * Executes one named server method for a path, passing an Activity item whose id is the path's
 * related activity id.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Workflow;

namespace Aras.Server.Workflow.Activities.Evaluation.Completion.Paths.Running.Methods
{
  internal sealed class RunPathMethodHandler : IActionHandler<global::Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethod>
  {
    private readonly IMethodEvaluator _methodEvaluator;
    private readonly IErrorLookup _errorLookup;

    public RunPathMethodHandler(IMethodEvaluator methodEvaluator, IErrorLookup errorLookup)
    {
      _methodEvaluator = methodEvaluator;
      _errorLookup = errorLookup;
    }

    public void Invoke(Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.RunPathMethod action)
    {
      XmlDocument tmpDom = action.TmpDom;
      XmlDocument responseDom = action.ResponseDom;
      
      // LoadXml replaces the whole content of the request document. Each call therefore starts
      // from a single Item element, even when the caller reuses the document.
      tmpDom.LoadXml("<Item type='Activity' id='" + action.PathRelatedId + "'/>");

      // A false result becomes an InnovatorServerException built from the response document, which
      // stops the caller's loop over methods.
      if (!_methodEvaluator.ExecuteMethodByName(_errorLookup, tmpDom, responseDom, action.MethodName))
        throw new InnovatorServerException(responseDom);
    }
  }
}
