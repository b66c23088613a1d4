/*
 * Mediator action that takes one XML document and returns an XmlElement.
 */
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record GetNotNullRequestItem(XmlDocument Dom) : Mediator.IAction<XmlElement>;
