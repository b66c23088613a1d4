/*
 * Mediator action taking input and output XML documents, with no result value.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal sealed record UpdateFlaggedByIdsAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
}
