using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;

namespace Aras.Server.Workflow;

/// <summary>
/// The SOAP action StartDefaultWorkflow: starts, for the item the request names by its type and id,
/// a process of its item type's default workflow map, related to the item; an item type without one
/// starts none. Answers "Ok".
/// </summary>
internal sealed class StartDefaultWorkflowHandler(
    IErrorLookup errorLookup,
    ICacheItemType cacheItemType,
    ICacheWorkflow cacheWorkflow,
    IInnovatorContext contextII,
    ISoapActionNameTransformer soapActionNameTransformer,
    IActionProcessor actionProcessor) : IActionHandler<StartDefaultWorkflow>
{
    public void Invoke(StartDefaultWorkflow action)
    {
        var item = Soap.GetNotNullRequestItem(action.InDom, errorLookup);
        string itemId = XmlItem.GetNotEmptyId(item, errorLookup);
        var itemType = cacheItemType.GetItemType(item);
        string workflowMapId = cacheWorkflow.GetDefaultWorkflow(itemType.Id);
        if (!string.IsNullOrEmpty(workflowMapId))
        {
            actionProcessor.Process(new StartWorkflowByMapId(itemType, [itemId], workflowMapId));
        }

        Soap.MakeResponseMessage(action.OutDom, "Ok", contextII.GetDecodedHeader("SOAPACTION"), soapActionNameTransformer);
    }
}
