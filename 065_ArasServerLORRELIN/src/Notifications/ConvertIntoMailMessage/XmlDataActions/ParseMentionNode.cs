/*
 * Packs an XML document, source line, start index and start/end tags into a string-returning
 * action.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record ParseMentionNode(
    XmlDocument XmlDocument,
    string SourceLine,
    int StartMentionIndex,
    string StartMentionTag,
    string EndMentionTag)
    : IAction<string>;
