using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;

namespace Aras.Server.Workflow;

/// <summary>
/// The SOAP action ReassignActivity: assigns the activity the request item names by its id to the
/// identity in its identity_id; answers "Ok".
/// </summary>
internal sealed class ReassignActivityHandler(
    IErrorLookup errorLookup,
    IInnovatorContext contextII,
    ISoapActionNameTransformer soapActionNameTransformer,
    IActionProcessor actionProcessor) : IActionHandler<ReassignActivity>
{
    public void Invoke(ReassignActivity action)
    {
        var item = Soap.GetNotNullRequestItem(action.InDom, errorLookup);
        actionProcessor.Process(new ReassignActivityById(XmlItem.GetNotEmptyId(item, errorLookup), XmlItem.GetItemProperty(item, "identity_id")));
        Soap.MakeResponseMessage(action.OutDom, "Ok", contextII.GetDecodedHeader("SOAPACTION"), soapActionNameTransformer);
    }
}
