/*
 * Mediator request that takes an SMTP server config and yields a NetworkCredential for it.
 */
using Aras.Mediator;
using Aras.Server.Core.ConfigSections;
using System.Net;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed record GetSmtpCredential(SmtpServerConfig config) : IAction<NetworkCredential>;
