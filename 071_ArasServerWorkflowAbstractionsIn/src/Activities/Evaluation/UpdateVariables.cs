using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>Stores the variables' values for an assignment.</summary>
public sealed record UpdateVariables(VariableArg[] Variables, string AssignmentId) : IAction;
