/*
 * Sends a message over SMTP after stamping it with the deployment id header, which is added only
 * when the configured id is non-null and non-empty. The ignore flag is passed unchanged to the
 * SMTP send.
 */
using System.Net.Mail;
using Aras.Server.Mailing.Abstractions;
using Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

namespace Aras.Server.Mailing;

internal class SmtpEmailSender(Mediator.IActionProcessor actionProcessor) : IEmailSender
{
    private readonly Mediator.IActionProcessor _actionProcessor = actionProcessor;

    public void SetupAndSend(MailMessage msg, bool ignoreServiceException)
    {
        string deploymentId = _actionProcessor.Process(new GetArasDeploymentId());
        if (!string.IsNullOrEmpty(deploymentId))
        {
            _actionProcessor.Process(new SetDeploymentIdToMessage(msg, deploymentId));
        }

        _actionProcessor.Process(new TrySmtpSendEmail(msg, ignoreServiceException));
    }
}
