/*
 * Sends a MailMessage through the Microsoft Graph API. A mediator action first converts it to a
 * Graph message, which is then posted to the sendMail endpoint of the user whose address is the
 * message's From address. Callers of SetupAndSend are blocked until the post completes.
 */
using System.Net.Mail;
using Aras.Server.Mailing.Abstractions;
using Aras.Server.Mailing.MicrosoftGraphApiMessageMapper;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Kiota.Abstractions;

namespace Aras.Server.Mailing;

internal class MicrosoftGraphApiEmailSender(
    IMicrosoftGraphServiceClientProvider graphServiceClientProvider,
    Mediator.IActionProcessor actionProcessor)
    : IEmailSender
{
    private readonly IMicrosoftGraphServiceClientProvider _graphServiceClientProvider = graphServiceClientProvider;
    private readonly Mediator.IActionProcessor _actionProcessor = actionProcessor;

    public void SetupAndSend(MailMessage msg, bool ignoreServiceException)
    {
        // Conversion runs before the client is obtained, so a mapping failure throws before any
        // credential is built.
        var graphMessage = _actionProcessor.Process(new MapToGraphApiMessage(msg));

        var graphClient = _graphServiceClientProvider.GetClient();

        try
        {
            // Wait blocks the calling thread until the post completes; an ApiException is
            // swallowed only when the caller asked to ignore it.
            graphClient.Users[msg.From.Address]
                .SendMail
                .PostAsync(new SendMailPostRequestBody { Message = graphMessage })
                .Wait();
        }
        catch (ApiException) when (ignoreServiceException)
        {
        }
    }
}
