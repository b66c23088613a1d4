/*
 * Carries message content plus start and end mention tag strings as an IAction whose result is an
 * XmlDocument.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record ConvertMessageIntoXml(
    string MessageContent,
    string StartMentionTag,
    string EndMentionTag) : IAction<XmlDocument>;
