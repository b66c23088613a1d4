/*
 * Request record that carries an input and an output XML document, bound by its attributes to the
 * named SOAP and item actions.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using System.Xml;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Entrypoints;

[SoapAction("GetItemNextStates"), ItemAction("getItemNextStates")]
public sealed record GetItemNextStates(XmlDocument InDom, XmlDocument OutDom) : IAction;
