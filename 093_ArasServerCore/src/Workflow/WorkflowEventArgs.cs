using System.Collections.Generic;

namespace Aras.Workflow
{
    // The event data handed to a workflow server method (Aras.Workflow.IOn...ServerMethod) for each
    // activity event. The server builds them (the ...EventArgsInternal classes) and supplies the
    // assignments and paths each event involves.

    public abstract class OnActivateEventArgs { }

    public abstract class OnAssignEventArgs { }

    public abstract class OnCloseEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
    }

    public abstract class OnDelegateEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
        public abstract ActivityAssignment NewAssignment { get; }
    }

    public abstract class OnDueEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
    }

    public abstract class OnEscalateEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
        public abstract ActivityAssignment NewAssignment { get; }
    }

    public abstract class OnRefuseEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
        public abstract ActivityAssignment NewAssignment { get; }
    }

    public abstract class OnRemindEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
    }

    public abstract class OnVoteEventArgs
    {
        public abstract ActivityAssignment CurrentAssignment { get; }
        /// <summary> The paths the assignee can vote for. </summary>
        public abstract IList<WorkflowProcessPath> VotePaths { get; }
    }
}
