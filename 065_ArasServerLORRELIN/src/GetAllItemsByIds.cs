/*
 * Request record that carries one input XML document and is declared as an IAction of XmlDocument.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetAllItemsByIds(XmlDocument InDom) : IAction<XmlDocument>;
}
