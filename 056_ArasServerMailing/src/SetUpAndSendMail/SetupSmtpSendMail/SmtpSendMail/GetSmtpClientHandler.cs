/*
 * Builds a System.Net.Mail SmtpClient from an SmtpServerConfig. Host, port, SSL flag, pickup
 * directory and delivery method are copied over, the delivery method being a number cast to
 * SmtpDeliveryMethod. Credentials come from the GetSmtpCredential action, which may yield none.
 */
using System;
using System.Globalization;
using Aras.Mediator;
using Aras.Server.Core.ConfigSections;

namespace Aras.Server.Mailing.SetUpAndSendMail.SetupSmtpSendMail.SmtpSendMail;

internal sealed class GetSmtpClientHandler(IActionProcessor actionProcessor) : IActionHandler<GetSmtpClient, System.Net.Mail.SmtpClient>
{
    private readonly IActionProcessor _actionProcessor = actionProcessor;

    public System.Net.Mail.SmtpClient Invoke(GetSmtpClient action)
    {
        SmtpServerConfig config = action.config;
        var host = config.SmtpServerHost;
        var smtp = new System.Net.Mail.SmtpClient()
        {
            Host = host,
            Port = config.SmtpServerPort,
            EnableSsl = config.IsSslEnabled,
            Credentials = _actionProcessor.Process(new GetSmtpCredential(config)),
            DeliveryMethod = (System.Net.Mail.SmtpDeliveryMethod)config.DeliveryMethod,
            PickupDirectoryLocation = config.PickupDirectoryLocation
        };

        // A host named "queue" in any letter case overrides the configured delivery method; for
        // example, "Queue" becomes "QUEUE" and matches. The host must be non-null for ToUpper.
        if (string.Equals(host.ToUpper(CultureInfo.InvariantCulture), "QUEUE", StringComparison.Ordinal))
        {
            // put emails in pickup directory IIS
            smtp.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.PickupDirectoryFromIis;
        }

        return smtp;
    }
}
