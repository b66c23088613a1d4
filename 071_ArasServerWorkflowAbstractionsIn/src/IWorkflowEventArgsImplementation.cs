/*
 * Describes the data an event-args implementation exposes: the activity, current and new
 * assignments, delegation target and event identity. It also has a hook that writes required
 * properties onto an XML item element. Vote events add a list of paths.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    public interface IWorkflowEventArgsImplementation
    {
        WorkflowProcessActivity Activity { get; }
        string DelegateTo { get; }
        ActivityAssignment CurrentAssignment { get; }
        ActivityAssignment NewAssignment { get; }
        string EventName { get; }
        WorkflowEvent EventType { get; }

        void AddRequiredPropertiesToItem(XmlElement item);
    }

    public interface IEventWithPathToVoteImpl : IWorkflowEventArgsImplementation
    {
        IList<WorkflowProcessPath> VotePaths { get; }
    }
}
