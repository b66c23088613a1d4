/*
 * Action record carrying input and output XmlDocuments, tagged "ActivateActivity" for item and
 * SOAP action rather than its type name.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[ItemAction("ActivateActivity"), SoapAction("ActivateActivity")]
public sealed record GetAndActivateActivity(XmlDocument InDom, XmlDocument OutDom) : IAction;
