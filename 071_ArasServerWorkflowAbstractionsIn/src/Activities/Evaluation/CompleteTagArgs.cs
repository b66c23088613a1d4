/*
 * Pairs a string value with an IsSet flag, so an unset tag can be told apart from any value.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record CompleteTagArgs(
    bool IsSet,
    string Value
);
