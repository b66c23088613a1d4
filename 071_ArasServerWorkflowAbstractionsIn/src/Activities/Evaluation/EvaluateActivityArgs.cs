/*
 * Gathers the inputs for evaluating an activity. Its array members make record equality compare
 * them by reference, not by their content.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record EvaluateActivityArgs(
    string ActivityId,
    string AssignmentId,
    string Comments,
    string DelegateTo,
    bool IsAuthenticationMissing,
    CompleteTagArgs CompleteTag,
    PathArg[] PathsList,
    TaskArg[] Tasks,
    VariableArg[] Variables
);
