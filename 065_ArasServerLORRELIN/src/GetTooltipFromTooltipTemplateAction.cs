/*
 * Immutable request record that pairs an input and an output XmlDocument and is a plain IAction,
 * so it returns no value.
 */
using Aras.Mediator;

using System.Xml;

namespace Aras.Server.LORRELIN;

internal sealed record GetTooltipFromTooltipTemplateAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
