using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow;

/// <summary>
/// The SOAP action LoadProcessInstance: answers, in its Result, the process document (its
/// activities as nodes and its paths as transitions) of the process the request item names by its id.
/// </summary>
internal sealed class LoadProcessInstanceHandler(IErrorLookup errorLookup, IActionProcessor actionProcessor) : IActionHandler<LoadProcessInstance>
{
    public void Invoke(LoadProcessInstance action)
    {
        string processId = XmlItem.GetNotEmptyId(Soap.GetNotNullRequestItem(action.InDom, errorLookup), errorLookup);
        string processXml = actionProcessor.Process(new LoadProcessInstanceById(processId));
        Soap.MakeBordersImplementation(action.OutDom).InnerXml = processXml;
    }
}
