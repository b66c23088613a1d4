/*
 * Positional record that holds input and output XML documents and is declared as a non-generic
 * IAction.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal sealed record GetForumsForUserAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
}
