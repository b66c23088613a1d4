/*
 * Result-less action message pairing an original activity id with a cloned activity element;
 * unlike the email and assignment messages, it carries no response document.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

using Aras.Mediator;
using System.Xml;

public sealed class CopyActivityRelationships : IAction
{
    public CopyActivityRelationships(string originalActivityId, XmlElement clonedActivity)
    {
        OriginalActivityId = originalActivityId;
        ClonedActivity = clonedActivity;
    }

    public string OriginalActivityId { get; }

    public XmlElement ClonedActivity { get; }
}
