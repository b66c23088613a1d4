/*
 * Wraps a single request XmlDocument as an IAction whose type argument is XmlElement.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetMessageItemForSecureMessage(XmlDocument RequestDocument) : IAction<XmlElement>;
