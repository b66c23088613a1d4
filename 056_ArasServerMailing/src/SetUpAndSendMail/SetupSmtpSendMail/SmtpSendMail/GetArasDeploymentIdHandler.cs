/*
 * Answers GetArasDeploymentId by reading the configuration key "DeploymentId". The result is null
 * when the key is absent, which SmtpEmailSender treats as no id.
 */
using Aras.Mediator;
using Microsoft.Extensions.Configuration;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed class GetArasDeploymentIdHandler(IConfiguration configuration) : IActionHandler<GetArasDeploymentId, string>
{
    private const string DeploymentIdEnvironmentVariableName = "DeploymentId";
    private readonly IConfiguration configuration = configuration;

    public string Invoke(GetArasDeploymentId action)
    {
        return configuration[DeploymentIdEnvironmentVariableName];
    }
}
