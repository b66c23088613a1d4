/*
 * Mediator action that requests the deployment id as a string.
 */
using Aras.Mediator;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed record GetArasDeploymentId : IAction<string>;
