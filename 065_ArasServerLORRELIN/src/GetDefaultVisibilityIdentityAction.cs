/*
 * Record that implements the non-generic IAction and carries two XmlDocument values, InDom and
 * OutDom.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetDefaultVisibilityIdentityAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
