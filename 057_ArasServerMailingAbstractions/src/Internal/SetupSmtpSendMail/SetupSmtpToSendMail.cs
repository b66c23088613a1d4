/*
 * Mediator action wrapping a MailMessage; IgnoreSmtpException defaults to false when omitted.
 */
using Aras.Mediator;
using System.Net.Mail;

namespace Aras.Server.Mailing.Abstractions.Internal.SetupSmtpSendMail;

public sealed record SetupSmtpToSendMail(MailMessage Msg, bool IgnoreSmtpException = false) : IAction;
