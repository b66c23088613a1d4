using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnRemindEventArgs is a data class for a reminder event in the workflow e-mail notification.
    /// This is the Internal class for OnRemindEventArgs.
    /// </summary>
    public class OnRemindEventArgsInternal : OnRemindEventArgs, IWorkflowEventArgsImplementation
    {
        private readonly IWorkflowEventArgsImplementation _defaultImpl;

        /// <summary>
        /// No null check is made; a null implementation fails on the first member access.
        /// </summary>
        public OnRemindEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImpl = impl;
        }

        /// <summary>
        /// Only CurrentAssignment overrides the base class; the other members are interface members
        /// that forward to the implementation.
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
