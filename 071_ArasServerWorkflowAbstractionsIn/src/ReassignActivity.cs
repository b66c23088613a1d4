/*
 * Declares an IAction record, tagged with the SoapAction name ReassignActivity, that carries two
 * XmlDocuments: InDom and OutDom.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[SoapAction("ReassignActivity")]
public sealed record ReassignActivity(XmlDocument InDom, XmlDocument OutDom) : IAction;
