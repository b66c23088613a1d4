/*
 * Result-less action message bundling an original activity id, a cloned activity element and a
 * response document, each set once from the primary constructor without null checks.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

using Aras.Mediator;
using System.Xml;

public sealed class CopyActivityAssignments(string originalActivityId, XmlElement clonedActivity, XmlDocument responseDom) : IAction
{
    public string OriginalActivityId { get; } = originalActivityId;

    public XmlElement ClonedActivity { get; } = clonedActivity;

    public XmlDocument ResponseDom { get; } = responseDom;
}
