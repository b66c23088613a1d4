/*
 * Request record that pairs an input XML document with an output XML document, declared as a
 * non-generic IAction.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetForumSearchItemsAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
}
