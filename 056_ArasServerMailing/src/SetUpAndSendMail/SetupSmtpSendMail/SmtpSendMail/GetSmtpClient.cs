/*
 * Mediator request that carries an SMTP server config and yields an SmtpClient.
 */
using Aras.Mediator;
using Aras.Server.Core.ConfigSections;
using System.Net.Mail;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed record GetSmtpClient(SmtpServerConfig config) : IAction<SmtpClient>;
