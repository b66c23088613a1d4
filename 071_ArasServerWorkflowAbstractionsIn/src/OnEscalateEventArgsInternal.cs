using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnEscalateEventArgs is a data class for escalated event in the workflow e-mail notification.
    /// On escalate means when an activity's "escalated to"-user is changed.
    /// This is the Internal class for OnEscalateEventArgs.
    /// </summary>
    public class OnEscalateEventArgsInternal : OnEscalateEventArgs, IWorkflowEventArgsImplementation
    {
        /// <summary>
        /// Each member reads through this field on every call, so values are never copied at
        /// construction time.
        /// </summary>
        private readonly IWorkflowEventArgsImplementation _defaultImpl;

        public OnEscalateEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImpl = impl;
        }

        public WorkflowProcessActivity Activity => _defaultImpl.Activity;
        public string DelegateTo => _defaultImpl.DelegateTo;
        public string EventName => _defaultImpl.EventName;
        public WorkflowEvent EventType => _defaultImpl.EventType;
        /// <summary>
        /// Both assignment properties override the base class, so callers using the
        /// OnEscalateEventArgs type get the implementation's values rather than base defaults.
        /// </summary>
        public override ActivityAssignment CurrentAssignment => _defaultImpl.CurrentAssignment;
        public override ActivityAssignment NewAssignment => _defaultImpl.NewAssignment;
        public void AddRequiredPropertiesToItem(XmlElement item) => _defaultImpl.AddRequiredPropertiesToItem(item);
    }
}
