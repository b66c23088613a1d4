/*
 * Immutable record pairing an input and an output XmlDocument, passed as an IAction.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record DisableSecureMessageAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
