/*
 * Asks for the XSL template used to render messages as HTML.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.Templates;

internal sealed record GetMessageXslTemplate : IAction<string>;
