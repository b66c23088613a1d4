/*
 * Carries an input and an output XML document as one action, tagged with the GetAssignedTasks SOAP
 * action name.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.InBasket.Abstractions.Internal;

[SoapAction("GetAssignedTasks")]
public sealed record GetAssignedTasks(XmlDocument InDom, XmlDocument OutDom) : IAction;
