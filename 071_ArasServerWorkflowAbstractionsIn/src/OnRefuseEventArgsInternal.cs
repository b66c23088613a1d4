using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnRefuseEventArgs is a data class for the refused event in the workflow e-mail notification.
    /// This is the Internal class for OnRefuseEventArgs.
    /// </summary>
    public class OnRefuseEventArgsInternal : OnRefuseEventArgs, IWorkflowEventArgsImplementation
    {
        /// <summary>
        /// Every member forwards to this field on each access, so the wrapper keeps no state of its
        /// own.
        /// </summary>
        private readonly IWorkflowEventArgsImplementation _defaultImpl;

        public OnRefuseEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImpl = impl;
        }

        public WorkflowProcessActivity Activity => _defaultImpl.Activity;
        public string DelegateTo => _defaultImpl.DelegateTo;
        public string EventName => _defaultImpl.EventName;
        public WorkflowEvent EventType => _defaultImpl.EventType;
        /// <summary>
        /// CurrentAssignment and NewAssignment override the base class, so both are visible through
        /// an OnRefuseEventArgs reference.
        /// </summary>
        public override ActivityAssignment CurrentAssignment => _defaultImpl.CurrentAssignment;
        public override ActivityAssignment NewAssignment => _defaultImpl.NewAssignment;
        public void AddRequiredPropertiesToItem(XmlElement item) => _defaultImpl.AddRequiredPropertiesToItem(item);
    }
}
