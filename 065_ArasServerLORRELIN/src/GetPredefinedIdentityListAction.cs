/*
 * Record that implements the non-generic IAction and pairs an InDom XmlDocument with an OutDom
 * XmlDocument.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetPredefinedIdentityListAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
