/*
 * Mediator request passing user item XML text, answered with an XmlElement.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetUserItem(string UserItemXml) : IAction<XmlElement>;
}
