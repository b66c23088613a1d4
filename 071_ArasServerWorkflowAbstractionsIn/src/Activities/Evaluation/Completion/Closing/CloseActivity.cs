using Aras.Mediator;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Closing;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Completion.Closing;
/// <summary>Closes specified <see cref="WorkflowProcessActivity"/>.</summary>
/// <param name="Activity">The activity to close.</param>
/// <param name="ActivityAssignment">The <see cref="ActivityAssignment"/> or <see langword="null"/>.</param>
/// <param name="WorkflowProcess">The <see cref="WorkflowProcess"/> that will be updated to a new one if <see cref="Activity"/> closed.</param>
/// <returns><see cref="int"/> representing value from <see cref="CloseActivityResultCode"/>.</returns>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="Activity"/> is <see langword="null"/>.</exception>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="WorkflowProcess"/> is <see langword="null"/>.</exception>
public sealed record CloseActivity(WorkflowProcessActivity Activity, ActivityAssignment? ActivityAssignment, WorkflowProcess WorkflowProcess) : IAction;
