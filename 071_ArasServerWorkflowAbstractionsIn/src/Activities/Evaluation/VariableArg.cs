namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>
/// An activity variable sent with a vote: its id and the new value, carried as raw text.
/// </summary>
public sealed record VariableArg(string Id, string Value);
