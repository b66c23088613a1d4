/*
 * Immutable record message that wraps one input XmlDocument and implements IAction<Item>.
 */
using Aras.IOM;
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetDefaultIdentity(XmlDocument InDom) : IAction<Item>;
