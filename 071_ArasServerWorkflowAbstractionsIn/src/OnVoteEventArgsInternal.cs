using System.Collections.Generic;
using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnVoteEventArgs is data class for an OnVote event in the workflow e-mail notification.
    /// It must be activity's "managed by" method = "vote process" and if there are more than one process users assigned,
    /// event is sent to the delegated user(s) and if this user is not tested then send the event to the use
    /// as OnAssign event(managed by all users), otherwise do nothing.
    /// This is the Internal class for OnVoteEventArgs.
    /// </summary>
    public class OnVoteEventArgsInternal : OnVoteEventArgs, IEventWithPathToVoteImpl, IWorkflowEventArgsImplementation
    {
        /// <summary>
        /// This field is typed as IEventWithPathToVoteImpl rather than the plain workflow
        /// interface, because VotePaths is only available through that type.
        /// </summary>
        private readonly IEventWithPathToVoteImpl _defaultImpl;

        /// <summary>
        /// Unlike the other wrappers, this constructor requires the vote-specific implementation,
        /// so it can also supply the vote paths.
        /// </summary>
        public OnVoteEventArgsInternal(IEventWithPathToVoteImpl impl)
        {
            _defaultImpl = impl;
        }

        /// <summary> Collection with process paths where the recipient can vote </summary>
        public override IList<WorkflowProcessPath> VotePaths => _defaultImpl.VotePaths;
        /// <summary>
        /// VotePaths and CurrentAssignment override the base class; the remaining members forward
        /// to the same implementation on each read.
        /// </summary>
        public override ActivityAssignment CurrentAssignment => _defaultImpl.CurrentAssignment;
        public WorkflowProcessActivity Activity => _defaultImpl.Activity;
        public string DelegateTo => _defaultImpl.DelegateTo;
        public ActivityAssignment NewAssignment => _defaultImpl.NewAssignment;
        public string EventName => _defaultImpl.EventName;
        public WorkflowEvent EventType => _defaultImpl.EventType;
        public void AddRequiredPropertiesToItem(XmlElement item) => _defaultImpl.AddRequiredPropertiesToItem(item);
    }
}
