using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.SoapActions;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Process;
using Aras.Server.Workflow.Abstractions.Internal.Users;

namespace Aras.Server.Workflow;

/// <summary>
/// The SOAP action ValidateVote: checks a vote as EvaluateActivity receives it, without casting it:
/// the active activity of an active process, the paths chosen among its own, the tasks and
/// variables, the user's right to vote on the assignment, and the vote's authentication (its mode,
/// password or esignature, and the user's hashed password or e-signature; no mode asks for none).
/// Answers "Ok"; a failing check is the fault.
/// </summary>
internal sealed class ValidateVoteHandler(
    IErrorLookup errorLookup,
    IInnovatorContext contextII,
    ISoapActionNameTransformer soapActionNameTransformer,
    IActionProcessor actionProcessor) : IActionHandler<ValidateVote>
{
    public void Invoke(ValidateVote action)
    {
        var outDom = action.OutDom;
        var args = actionProcessor.Process(new ParseItemDom(action.InDom));
        var activity = actionProcessor.Process(new GetActiveActivity(args.ActivityId, outDom));
        var outgoingPaths = actionProcessor.Process(new GetActivityOutgoingPaths(activity, outDom));
        actionProcessor.Process(new PreparePathesToEvaluate(args, outgoingPaths, outDom));
        actionProcessor.Process(new ValidateTasksList(args.Tasks, activity.Id, outDom));
        actionProcessor.Process(new ValidateVariablesList(args.Variables, activity.Id, outDom));
        var process = actionProcessor.Process(new GetProcessByActivityId(activity.Id));
        var assignment = actionProcessor.Process(new GetActivityAssignmentInfo(activity, args.AssignmentId));
        actionProcessor.Process(new CheckThatUserInAllowedIdentities(activity, process.Id, assignment?.RelatedId ?? string.Empty));

        var authentication = action.InDom.SelectSingleNode("//Item/Authentication") as XmlElement;
        string mode = authentication?.GetAttribute("mode");
        if (authentication == null || (!string.IsNullOrEmpty(mode) && !actionProcessor.Process(new ValidateUser(mode, authentication.InnerText))))
        {
            Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, errorLookup.Lookup("ValidateVote_AuthenticationFailed"));
            return;
        }

        Soap.MakeResponseMessage(outDom, "Ok", contextII.GetDecodedHeader("SOAPACTION"), soapActionNameTransformer);
    }
}
