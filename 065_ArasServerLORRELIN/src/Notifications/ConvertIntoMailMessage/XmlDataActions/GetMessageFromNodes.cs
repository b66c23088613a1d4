/*
 * Packs an XML document with start and end indexes into a string-returning action.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record GetMessageFromNodes(XmlDocument Document, int StartIndex, int EndIndex) : IAction<string>;
