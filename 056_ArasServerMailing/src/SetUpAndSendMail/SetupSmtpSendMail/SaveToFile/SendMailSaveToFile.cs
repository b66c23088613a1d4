/*
 * Request carrying a MailMessage, declared with no result value.
 */
namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SaveToFile;

using System.Net.Mail;

using Aras.Mediator;

internal sealed record SendMailSaveToFile(MailMessage msg) : IAction;
