/*
 * Gives SMTP credentials from the configured user and password. When the user is null, empty or
 * whitespace it returns null, so the client gets no credentials.
 */
using System.Net;
using Aras.Mediator;
using Aras.Server.Core.ConfigSections;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed class GetSmtpCredentialHandler: IActionHandler<GetSmtpCredential, NetworkCredential?>
{
    public NetworkCredential? Invoke(GetSmtpCredential action)
    {
        SmtpServerConfig config = action.config;
        string user = config.User;
        if (string.IsNullOrWhiteSpace(user))
        {
            return null;
        }

        return new(user, config.Password);
    }
}
