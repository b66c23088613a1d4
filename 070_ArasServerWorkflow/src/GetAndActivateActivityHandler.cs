using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;

namespace Aras.Server.Workflow;

/// <summary>
/// The SOAP and item action ActivateActivity: reads the activity the request item names by its id
/// and activates it, as a started process activates its start activity; answers "Ok".
/// </summary>
internal sealed class GetAndActivateActivityHandler(
    IErrorLookup errorLookup,
    IInnovatorContext contextII,
    ISoapActionNameTransformer soapActionNameTransformer,
    IActionProcessor actionProcessor) : IActionHandler<GetAndActivateActivity>
{
    public void Invoke(GetAndActivateActivity action)
    {
        string activityId = XmlItem.GetNotEmptyId(Soap.GetNotNullRequestItem(action.InDom, errorLookup), errorLookup);
        var activity = actionProcessor.Process(new GetActivity(activityId));
        actionProcessor.Process(new ActivateActivity(activity));
        Soap.MakeResponseMessage(action.OutDom, "Ok", contextII.GetDecodedHeader("SOAPACTION"), soapActionNameTransformer);
    }
}
