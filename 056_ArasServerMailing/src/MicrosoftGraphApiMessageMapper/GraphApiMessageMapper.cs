/*
 * Mediator request records for mapping a System.Net.Mail message, its alternate views and stream
 * bytes onto Microsoft Graph types.
 */
using System.IO;
using System.Net.Mail;

using Aras.Mediator;

using Microsoft.Graph.Models;

namespace Aras.Server.Mailing.MicrosoftGraphApiMessageMapper;

internal sealed record ConvertMessageFromAlternateView(AlternateViewCollection msgAlternateViews, Message graphApiMessage)
    : IAction<Message>;

internal sealed record MapToGraphApiMessage(MailMessage msg)
    : IAction<Message>;

internal sealed record ReadBytesFromStream(Stream input)
    : IAction<byte[]>;
