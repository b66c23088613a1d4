/*
 * Positional record that carries one RequestItem XmlElement and implements IAction<Item>.
 */
using Aras.IOM;
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetManagerIdentity(XmlElement RequestItem) : IAction<Item>;
