/*
 * Immutable request record that holds one XML item element and is typed as IAction<XmlElement>, so
 * it yields an XmlElement.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetFilterValue(XmlElement Item) : IAction<XmlElement>;
