/*
 * Presents an IWorkflowEventArgsImplementation as an OnDueEventArgs: every member forwards to the
 * wrapped instance, so values are read from it on each access rather than copied at construction.
 */
using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal
{
    /// <summary> OnDueEventArgs is data class for due soon in workflow e-mail notification. </summary>
    public class OnDueEventArgsInternal : OnDueEventArgs, IWorkflowEventArgsImplementation
    {
        private readonly IWorkflowEventArgsImplementation _defaultImpl;

        /// <summary>
        /// A null impl is stored as is, and every member access then throws NullReferenceException.
        /// </summary>
        public OnDueEventArgsInternal(IWorkflowEventArgsImplementation impl)
        {
            _defaultImpl = impl;
        }

        /// <summary>
        /// Because this overrides the base member, code holding only an OnDueEventArgs reference
        /// still gets the wrapped value.
        /// </summary>
        public override ActivityAssignment CurrentAssignment => _defaultImpl.CurrentAssignment;
        public string DelegateTo => _defaultImpl.DelegateTo;
        public ActivityAssignment NewAssignment => _defaultImpl.NewAssignment;
        public string EventName => _defaultImpl.EventName;
        public WorkflowProcessActivity Activity => _defaultImpl.Activity;
        public WorkflowEvent EventType => _defaultImpl.EventType;
        public void AddRequiredPropertiesToItem(XmlElement item) => _defaultImpl.AddRequiredPropertiesToItem(item);
    }
}
