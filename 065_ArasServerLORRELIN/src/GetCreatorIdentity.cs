/*
 * Immutable record message that holds one request XmlElement and implements IAction<Item>.
 */
using Aras.IOM;
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetCreatorIdentity(XmlElement RequestItem) : IAction<Item>;
