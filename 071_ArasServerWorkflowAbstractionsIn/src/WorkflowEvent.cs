namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// Each member has a matching factory method in IWorkflowEventArgsImplFactory.
    /// </summary>
    public enum WorkflowEvent
    {
        OnActivate,
        OnAssign,
        OnClose,
        OnDelegate,
        OnDue,
        OnEscalate,
        OnRefuse,
        OnRemind,
        OnVote,
        // The events below are told apart by the e-mail handlers; no factory method
        // raises them.
        WorkflowStart,
        Complete,
        Reassign,
        ProjectAbort
    }
}
