/*
 * Mediator request carrying a request XML document, answered with an XmlElement.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetMessageItem(XmlDocument RequestDocument) : IAction<XmlElement>;
}
