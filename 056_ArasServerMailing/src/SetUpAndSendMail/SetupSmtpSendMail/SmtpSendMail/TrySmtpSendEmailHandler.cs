/*
 * Sends one message over SMTP using a client built from the injected config through GetSmtpClient,
 * and disposes the client when Invoke ends. An SmtpException is swallowed only when the action
 * asks to ignore it; all other exceptions propagate.
 */
using System.Net.Mail;
using Aras.Mediator;
using Aras.Server.Core.ConfigSections;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed class TrySmtpSendEmailHandler(IActionProcessor actionProcessor, SmtpServerConfig smtpServerConfig) : IActionHandler<TrySmtpSendEmail>
{
    private readonly IActionProcessor _actionProcessor = actionProcessor;
    private readonly SmtpServerConfig _smtpServerConfig = smtpServerConfig;

    public void Invoke(TrySmtpSendEmail action)
    {
        MailMessage msg = action.msg;
        bool ignoreSmtpException = action.ignoreSmtpException;

        using var smtp = _actionProcessor.Process(new GetSmtpClient(_smtpServerConfig));
        try
        {
            smtp.Send(msg);
        }
        catch (SmtpException) when (ignoreSmtpException)
        {
        }
    }
}
