/*
 * Mediator action with no typed reply that carries input and output XML documents, reachable
 * through one item action and one SOAP action.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;

[ItemAction("setDefaultLifecycle")]
[SoapAction("SetDefaultLifeCycle")]
public sealed record SetDefaultLifecycle(XmlDocument InDom, XmlDocument OutDom) : IAction;
