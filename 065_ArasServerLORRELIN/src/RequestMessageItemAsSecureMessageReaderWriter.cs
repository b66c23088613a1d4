/*
 * Wraps a single request XmlDocument as an IAction whose type argument is also XmlDocument.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record RequestMessageItemAsSecureMessageReaderWriter(XmlDocument RequestDocument) : IAction<XmlDocument>;
