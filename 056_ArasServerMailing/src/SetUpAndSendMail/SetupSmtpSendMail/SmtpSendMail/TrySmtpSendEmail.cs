/*
 * Mediator request without a result that carries a mail message and an ignoreSmtpException flag.
 */
using Aras.Mediator;
using System.Net.Mail;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed record TrySmtpSendEmail(MailMessage msg, bool ignoreSmtpException) : IAction;
