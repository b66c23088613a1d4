using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnCloseEventArgs is a data class for a closed event in the workflow e-mail notification.
    /// This is the Internal class for OnCloseEventArgs.
    /// </summary>
    public class OnCloseEventArgsInternal : OnCloseEventArgs, IWorkflowEventArgsImplementation
    {
        private readonly IWorkflowEventArgsImplementation _defaultImpl;

        /// <summary>
        /// The implementation is stored without validation, so passing null defers the failure to
        /// the first property read.
        /// </summary>
        public OnCloseEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImpl = impl;
        }

        /// <summary>
        /// Only CurrentAssignment overrides the base class; the other members are new public
        /// members that satisfy the interface and forward to the same implementation.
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
