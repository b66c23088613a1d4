/*
 * Mediator action registered as a SOAP action, carrying input and output XML documents plus an
 * optimization flag.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

[SoapAction("GetAssignedActivities")]
public sealed class GetAssignedActivities : IAction
{
    /// <summary>
    /// Chains to the three-argument constructor with optimized set to false, so a two-argument call
    /// always leaves Optimized false.
    /// </summary>
    public GetAssignedActivities(XmlDocument inDom, XmlDocument outDom) :
        this(inDom, outDom, false)
    {
        InDom = inDom;
        OutDom = outDom;
    }

    public GetAssignedActivities(XmlDocument inDom, XmlDocument outDom, bool optimized = false)
    {
        InDom = inDom;
        OutDom = outDom;
        Optimized = optimized;
    }

    public XmlDocument InDom { get; }

    public XmlDocument OutDom { get; }

    public bool Optimized { get; }
}
