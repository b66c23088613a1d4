/*
 * Handles an activity vote. It parses the request item from InDom, loads the active activity, its
 * outgoing paths and the caller's assignment, and checks the submitted tasks and variables. Then,
 * under the Workflow Manager identity, it saves the vote and tries a chain of completion
 * strategies in a fixed order. Each step is its own action sent through the action processor, so
 * this handler only orders the calls and passes results between them. Steps that take outDom
 * report errors into it, and the auth failure here throws InnovatorServerException; the first
 * strategy that returns true ends the method.
 */
using System.Linq;

using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Workflow;
using Aras.Server.Security;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Paths;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;
using Aras.Server.Workflow.Abstractions.Internal.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Process;

namespace Aras.Server.Workflow.Activities;

internal sealed class EvaluateActivityHandler : Mediator.IActionHandler<EvaluateActivity>
{
    private readonly Mediator.IActionProcessor _actionProcessor;
    private readonly IInnovatorContext _contextII;
    private readonly Core.SoapActions.ISoapActionNameTransformer _soapActionNameTransformer;
    private readonly IErrorLookup _errorLookup;
    private readonly IWorkflowEventArgsImplFactory _eventArgsImplFactory;
    private readonly ISecurityPermissions _secPermissions;

    public EvaluateActivityHandler(
        Mediator.IActionProcessor actionProcessor,
        IInnovatorContext contextII,
        Core.SoapActions.ISoapActionNameTransformer soapActionNameTransformer,
        IErrorLookup errorLookup,
        IWorkflowEventArgsImplFactory eventArgsImplFactory,
        ISecurityPermissions secPermissions
        )
    {
        _actionProcessor = actionProcessor;
        _contextII = contextII;
        _soapActionNameTransformer = soapActionNameTransformer;
        _errorLookup = errorLookup;
        _eventArgsImplFactory = eventArgsImplFactory;
        _secPermissions = secPermissions;
    }

    public void Invoke(EvaluateActivity action)
    {
        var outDom = action.OutDom;
        // Writes an "Ok" response into outDom before any other step, keyed by the decoded
        // SOAPACTION header; later failures record their fault in the same outDom.
        _ = Core.Soap.MakeResponseMessage(outDom, "Ok", _contextII.GetDecodedHeader("SOAPACTION"), _soapActionNameTransformer);

        var args = _actionProcessor.Process(new ParseItemDom(action.InDom));

        var currentProcessActivity = _actionProcessor.Process(new GetActiveActivity(args.ActivityId, outDom));
        var outgoingPaths = _actionProcessor.Process(new GetActivityOutgoingPaths(currentProcessActivity, outDom));

        // Both ids stay empty strings when no assignment matches, and those empty values go on to
        // the identity check and every update step.
        string assigneeId = string.Empty;
        string assignmentId = string.Empty;
        var assignmentInfo = _actionProcessor.Process(new GetActivityAssignmentInfo(currentProcessActivity, args.AssignmentId));
        if (assignmentInfo != null)
        {
            assignmentId = assignmentInfo.Id;
            assigneeId = assignmentInfo.RelatedId;
        }

        // Item1 holds the paths the user voted for, and Item2 the running path, whose name is used
        // if the activity is escalated at the end.
        var pathsResult = _actionProcessor.Process(new PreparePathesToEvaluate(args, outgoingPaths, outDom));
        var userPaths = pathsResult.Item1;
        var running = pathsResult.Item2;

        _actionProcessor.Process(
            new ValidateTasksList(args.Tasks, currentProcessActivity.Id, outDom)
            );
        _actionProcessor.Process(
            new ValidateVariablesList(args.Variables, currentProcessActivity.Id, outDom)
            );

        var workflowProcess = _actionProcessor.Process(new GetProcessByActivityId(args.ActivityId));

        var workflowProcessValidation = _actionProcessor.Process(new InitializeWorkflowProcessValidation(workflowProcess));

        // This check runs only after the lookups and the task and variable validation succeed, so
        // a request without an authentication id can still fail earlier with a different fault.
        if (args.IsAuthenticationMissing)
        {
            Core.Soap.SetErrorMessage(outDom, FaultCodes.Aras_GeneralServerFault, _errorLookup.Lookup("EvaluateActivity_InternalError"), "Workflow: EvaluateActivity: Authentication ID expected");
            throw new InnovatorServerException(outDom);
        }

        _actionProcessor.Process(new CheckThatUserInAllowedIdentities(currentProcessActivity, workflowProcess.Id, assigneeId));

        // Everything inside the using block runs with the Workflow Manager identity granted.
        // Disposing the scope ends the grant, including on early return or exception.
        var identity = Identity.GetByName("Workflow Manager");
        using (_secPermissions.GrantIdentity(identity))
        {
            _actionProcessor.Process(new UpdateVariables(args.Variables, assignmentId));
            _actionProcessor.Process(new UpdateTasks(args.Tasks, assignmentId));
            // When this returns true, the vote is saved without completing the assignment, and the
            // method returns before unlocking or evaluating anything.
            var needEvaluateActivity = _actionProcessor.Process(new TryUpdateAssignmentsWithoutCompletion(args.CompleteTag, assignmentId, args.Comments, outDom));
            if (needEvaluateActivity)
            {
                return;
            }
            _actionProcessor.Process(new UnlockAssignment(assignmentId));

            // When this returns true, refusal, delegation or escalation has taken over, and no
            // completion strategy runs.
            var refuseOrDelegateRequired = _actionProcessor.Process(new TryDelegateRefuseOrEscalateActivity(args, running, currentProcessActivity, workflowProcess, assignmentInfo, assigneeId));
            if (refuseOrDelegateRequired)
            {
                return;
            }

            _actionProcessor.Process(
                new CheckAllRequiredTasksAreCompleteAndVariablesHaveValues(currentProcessActivity.Id, assignmentId)
                );

            // The OnVote event args get a copy of userPaths, so methods, promotions and emails see
            // the voted paths before any completion is attempted.
            _actionProcessor.Process(
                new ExecuteActivityMethodsPromotionsAndSendEmail(workflowProcess, _eventArgsImplFactory.CreateForOnVote(currentProcessActivity, assignmentInfo, [.. userPaths]))
                );

            // From here the completion strategies run in order: auto activity, overridden path,
            // assignment check, then default paths. The first that returns true ends the call, and
            // the later ones never run.
            if (_actionProcessor.Process(new TryCompleteAsAutoActivity(currentProcessActivity, assignmentInfo, workflowProcessValidation, userPaths)))
            {
                return;
            }

            // userPaths[0] needs at least one voted path. Its name is recorded as the chosen path
            // when the assignment is closed, and the assignment is left enabled.
            _actionProcessor.Process(
                new CloseActivityAssignment(assignmentInfo, userPaths[0].Name, args.Comments, disableAssignment: false)
                );

            if (_actionProcessor.Process(new TryFollowOverridenPathAndComplete(currentProcessActivity, assignmentInfo, workflowProcessValidation, userPaths)))
            {
                return;
            }

            if (_actionProcessor.Process(new TryCheckAssignmentsAndComplete(currentProcessActivity, assignmentInfo, workflowProcessValidation, outgoingPaths)))
            {
                return;
            }

            if (_actionProcessor.Process(new TryFollowDefaultPathsAndComplete(currentProcessActivity, assignmentInfo, workflowProcessValidation, outgoingPaths)))
            {
                return;
            }

            // Reached only when no strategy completed the activity; the assignment is closed and
            // the activity escalated, using the running path's name.
            _actionProcessor.Process(new CloseAssignmentAndEscalateActivity(currentProcessActivity, workflowProcess, assignmentInfo, running.Name, args.Comments));
        }
    }
}
