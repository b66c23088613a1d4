/*
 * Result-less action message holding an original activity id and a cloned activity element,
 * assigned once in the constructor without validation, so neither reference can be swapped later.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Cloning;

using Aras.Mediator;
using System.Xml;

public sealed class CopyFieldsToClonedActivity : IAction
{
    public CopyFieldsToClonedActivity(string originalActivityId, XmlElement clonedActivity)
    {
        OriginalActivityId = originalActivityId;
        ClonedActivity = clonedActivity;
    }

    public string OriginalActivityId { get; }
    public XmlElement ClonedActivity { get; }
}
