using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnDelegateEventArgs is data class for delegated event in the workflow e-mail notification.
    /// On delegate means when an activity's "assigned to"-user is changed.
    /// This is the Internal class for OnDelegateEventArgs.
    /// </summary>
    public class OnDelegateEventArgsInternal : OnDelegateEventArgs, IWorkflowEventArgsImplementation
    {
        /// <summary>
        /// The field name differs from the sibling wrappers, but it plays the same role: every
        /// member forwards to it on each read.
        /// </summary>
        private readonly IWorkflowEventArgsImplementation _defaultImplementation;

        public OnDelegateEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImplementation = impl;
        }

        public WorkflowProcessActivity Activity => _defaultImplementation.Activity;
        public string DelegateTo => _defaultImplementation.DelegateTo;
        public string EventName => _defaultImplementation.EventName;
        public WorkflowEvent EventType => _defaultImplementation.EventType;
        /// <summary>
        /// CurrentAssignment and NewAssignment both override the base class here, so code holding
        /// an OnDelegateEventArgs reference sees the implementation's values for both.
        /// </summary>
        public override ActivityAssignment CurrentAssignment => _defaultImplementation.CurrentAssignment;
        public override ActivityAssignment NewAssignment => _defaultImplementation.NewAssignment;
        public void AddRequiredPropertiesToItem(XmlElement item) => _defaultImplementation.AddRequiredPropertiesToItem(item);
    }
}
