using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary>
    /// OnAssignEventArgs is a data class for an assigned event in the workflow e-mail notification.
    /// This is the Internal class for OnAssignEventArgs.
    /// </summary>
    public class OnAssignEventArgsInternal : OnAssignEventArgs, IWorkflowEventArgsImplementation
    {
        /// <summary>
        /// All members forward to this field on every access, so this class holds no state of its
        /// own beyond the supplied implementation.
        /// </summary>
        private readonly IWorkflowEventArgsImplementation _defaultImpl;

        /// <summary>
        /// The implementation is stored as given, without a null check; a null value surfaces only
        /// as an error on the first member access.
        /// </summary>
        public OnAssignEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImpl = impl;
        }

        public WorkflowProcessActivity Activity => _defaultImpl.Activity;
        public string DelegateTo => _defaultImpl.DelegateTo;
        public ActivityAssignment CurrentAssignment => _defaultImpl.CurrentAssignment;
        public ActivityAssignment NewAssignment => _defaultImpl.NewAssignment;
        public string EventName => _defaultImpl.EventName;
        public WorkflowEvent EventType => _defaultImpl.EventType;
        public void AddRequiredPropertiesToItem(XmlElement item) => _defaultImpl.AddRequiredPropertiesToItem(item);
    }
}
