using System.Xml;
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal;

/// <summary>
/// OnActivateEventArgs is a data class for an activated event in the workflow e-mail notification.
/// This is the Internal class for OnActivateEventArgs.
/// </summary>
public class OnActivateEventArgsInternal : OnActivateEventArgs, IWorkflowEventArgsImplementation
{
    /// <summary>
    /// Every member of this class reads from this field on each call, so nothing is cached and each
    /// value reflects the supplied implementation at the moment it is read.
    /// </summary>
    private readonly IWorkflowEventArgsImplementation _defaultImpl;

    /// <summary>
    /// No null check is made here; a null implementation only fails later, when a member is first
    /// read.
    /// </summary>
    public OnActivateEventArgsInternal(IWorkflowEventArgsImplementation impl)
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
