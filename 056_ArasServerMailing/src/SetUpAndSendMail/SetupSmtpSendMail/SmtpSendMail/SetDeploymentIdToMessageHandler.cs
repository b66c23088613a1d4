/*
 * Writes the deployment id into a custom header of the mail message, replacing any value already
 * stored under that header name.
 */
using Aras.Mediator;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed class SetDeploymentIdToMessageHandler : IActionHandler<SetDeploymentIdToMessage>
{
    private const string DeploymentIdHeader = "X-Aras-Deployment-Id";

    public void Invoke(SetDeploymentIdToMessage action)
    {
        action.mailMessage.Headers[DeploymentIdHeader] = action.deploymentId;
    }
}
