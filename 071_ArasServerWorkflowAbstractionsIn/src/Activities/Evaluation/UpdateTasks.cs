using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

/// <summary>Stores the tasks' completion and comments for an assignment.</summary>
public sealed record UpdateTasks(TaskArg[] Tasks, string AssignmentId) : IAction;
