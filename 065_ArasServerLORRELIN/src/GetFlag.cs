/*
 * Mediator request holding an XML document, answered with a bool.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetFlag(XmlDocument InDom) : IAction<bool>;
}
