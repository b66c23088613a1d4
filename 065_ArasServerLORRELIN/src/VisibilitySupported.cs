/*
 * Record message that holds one request XmlElement and implements IAction<bool>, not
 * IAction<Item>.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record VisibilitySupported(XmlElement RequestItem) : IAction<bool>;
