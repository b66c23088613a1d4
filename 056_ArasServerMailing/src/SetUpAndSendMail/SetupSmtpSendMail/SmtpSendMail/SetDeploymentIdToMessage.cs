/*
 * Mediator request without a result that pairs a mail message with a deployment id.
 */
using Aras.Mediator;
using System.Net.Mail;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed record SetDeploymentIdToMessage(MailMessage mailMessage, string deploymentId) : IAction;
