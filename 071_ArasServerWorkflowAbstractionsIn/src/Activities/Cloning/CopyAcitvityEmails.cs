/*
 * Result-less action message carrying an original activity id, a cloned activity element and a
 * response document; get-only properties fix the references, not the XML content.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

using Aras.Mediator;
using System.Xml;

public sealed class CopyAcitvityEmails(string originalActivityId, XmlElement clonedActivity, XmlDocument responseDom) : IAction
{
    public string OriginalActivityId { get; } = originalActivityId;
    public XmlElement ClonedActivity { get; } = clonedActivity;
    public XmlDocument ResponseDom { get; } = responseDom;
}
