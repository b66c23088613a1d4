using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods.DataAccess;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Paths.Running.Methods;
/// <summary>
/// Runs methods for a specific workflow process path.
/// </summary>
/// <param name="Path">The workflow process path containing methods to run.</param>
/// <param name="MethodType">The type of methods to run.<br/>
/// Use <see cref="TypeOfWorkflowMapPathMethod.AccessCheck"/> to run <see cref="WorkflowProcessPath.AccessCheckMethodName"/>.<br/>
/// Use <see cref="TypeOfWorkflowMapPathMethod.DisabledCheck"/> to run <see cref="WorkflowProcessPath.DisabledCheckMethodName"/>.<br/>
/// Use <see cref="TypeOfWorkflowMapPathMethod.JoinCheck"/> to run <see cref="WorkflowProcessPath.JoinCheckMethodName"/>.<br/>
/// Use <see cref="TypeOfWorkflowMapPathMethod.NotificationMethod"/> to run <see cref="WorkflowProcessPath.NotificationMethodName"/>.<br/>
/// Use custom method to run any existing method.
/// </param>
/// <returns><see langword="true"/>, if all path methods succeeded; otherwise, <see langword="false"/>.</returns>
public sealed record RunPathMethods(WorkflowProcessPath Path, TypeOfWorkflowMapPathMethod MethodType) : IAction;
