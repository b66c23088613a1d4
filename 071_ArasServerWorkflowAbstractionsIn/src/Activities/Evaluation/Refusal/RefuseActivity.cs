using Aras.Mediator;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Refusal;

/// <summary>Closes a refused assignment and assigns the activity to its escalation identity.</summary>
public sealed record RefuseActivity(WorkflowProcessActivity WorkflowProcessActivity, WorkflowProcess WorkflowProcess, ActivityAssignment ActivityAssignment, string PathName, string Comments) : IAction;
