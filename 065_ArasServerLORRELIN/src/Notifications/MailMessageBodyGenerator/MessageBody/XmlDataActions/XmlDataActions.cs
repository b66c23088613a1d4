/*
 * Time-related mediator requests; both carry the same single input string and expect a string
 * back.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody.XmlDataActions;

internal sealed record ConvertTimeFromNeutralToLorrelinFormat(string NeutalTime) : IAction<string>;

internal sealed record GetUtcOffsetFromCorporateTimeZone(string NeutalTime) : IAction<string>;
