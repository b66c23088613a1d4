/*
 * Mediator action with no typed reply that carries an input and an output XML document.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;

/// <summary>
/// Both casings of the item action name map to this same action.
/// </summary>
[ItemAction("promoteItem")]
[ItemAction("PromoteItem")]
[SoapAction("PromoteItem")]
public sealed record PromoteItem(XmlDocument InDom, XmlDocument OutDom) : IAction;
