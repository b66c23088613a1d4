/*
 * Mediator action registered under one name as both an item action and a SOAP action, carrying
 * input and output XML documents.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities;

[ItemAction("EvaluateActivity")]
[SoapAction("EvaluateActivity")]
public sealed class EvaluateActivity(XmlDocument inDom, XmlDocument outDom) : IAction
{
    public XmlDocument InDom => inDom;

    public XmlDocument OutDom => outDom;
}
