/*
 * Starts a pending workflow process. The process named by the request item is checked to be
 * Pending and unlocked, promoted to Active, and its single Start activity is activated. Every
 * check throws on failure, so the "Ok" response reaches OutDom only when all steps succeed.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Process.Starting;
using Aras.Server.Workflow.Abstractions.Internal.Process.Validation;

namespace Aras.Server.Workflow.Process;

internal sealed class StartWorkflowHandler : IActionHandler<StartWorkflow>
{
    private readonly IErrorLookup _errorLookup;
    private readonly IInnovatorContext _contextII;
    private readonly ISoapActionNameTransformer _soapActionNameTransformer;
    private readonly IActionProcessor _actionProcessor;

    public StartWorkflowHandler(
        IErrorLookup errorLookup,
        IInnovatorContext contextII,
        ISoapActionNameTransformer soapActionNameTransformer,
        IActionProcessor actionProcessor)
    {
        _errorLookup = errorLookup;
        _contextII = contextII;
        _soapActionNameTransformer = soapActionNameTransformer;
        _actionProcessor = actionProcessor;
    }

    public void Invoke(StartWorkflow action)
    {
        // The request must hold an item with a non-empty id, which is taken as the process id.
        string processId = XmlItem.GetNotEmptyId(
            Soap.GetNotNullRequestItem(action.ItemDom, _errorLookup),
            _errorLookup);

        WorkflowProcess process = _actionProcessor.Process(new GetProcessByProcessId(processId));
        // ValidateProcess throws when the state is not exactly "Pending" or when the process has
        // any LockedById value.
        _actionProcessor.Process(new ValidateProcess(process, "Pending"));
        // Because the target is "Active", PromoteProcess stamps active_date and then runs the
        // lifecycle promotion.
        _actionProcessor.Process(new PromoteProcess(process, "Active"));

        // The Start Activity
        string activityId = _actionProcessor.Process(new GetStartActivityId(process.Id));

        // Bring the Start Activity
        WorkflowProcessActivity startActivity = _actionProcessor.Process(new GetActivity(activityId));

        // Now that we have an Activity, we can activate it
        _actionProcessor.Process(new ActivateActivity(startActivity));

        // Prepare the Response
        Soap.MakeResponseMessage(
            action.OutDom,
            "Ok",
            _contextII.GetDecodedHeader("SOAPACTION"),
            _soapActionNameTransformer);
    }
}
