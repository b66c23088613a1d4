/*
 * Declares an IAction record, tagged with the SoapAction name ValidateVote, that carries two
 * XmlDocuments: InDom and OutDom.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal;

[SoapAction("ValidateVote")]
public sealed record ValidateVote(XmlDocument InDom, XmlDocument OutDom) : IAction;
