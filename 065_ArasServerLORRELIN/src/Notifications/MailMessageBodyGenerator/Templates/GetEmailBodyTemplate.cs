/*
 * Asks for the HTML template that notification e-mails are built from.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.Templates;

internal sealed record GetEmailBodyTemplate : IAction<string>;
