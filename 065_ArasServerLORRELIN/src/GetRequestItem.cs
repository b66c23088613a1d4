/*
 * Immutable request record that holds a whole XmlDocument and is typed as IAction<XmlElement>, so
 * it yields one element.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetRequestItem(XmlDocument Document) : IAction<XmlElement>;
