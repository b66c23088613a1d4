/*
 * Converts a System.Net.Mail MailMessage into a Microsoft Graph Message through three mediator
 * handlers. MapToGraphApiMessageHandler copies the To recipients, subject, body and file
 * attachments. When the plain Body is empty, it delegates to
 * ConvertMessageFromAlternateViewHandler, which builds the body and inline attachments from the
 * first alternate view. Both handlers read content through ReadBytesFromStreamHandler, which
 * buffers a stream into a byte array. The converter adds to an Attachments list it does not
 * create, so the mapper must set that list up before delegating.
 */
using Aras.Mediator;
using Microsoft.Graph.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Attachment = Microsoft.Graph.Models.Attachment;
using MailAttachment = System.Net.Mail.Attachment;
using LinkedResource = System.Net.Mail.LinkedResource;

namespace Aras.Server.Mailing.MicrosoftGraphApiMessageMapper
{
    internal sealed class ConvertMessageFromAlternateViewHandler : IActionHandler<ConvertMessageFromAlternateView, Message>
    {
        private readonly IActionProcessor _actionProcessor;

        public ConvertMessageFromAlternateViewHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public Message Invoke(ConvertMessageFromAlternateView action)
        {
            AlternateViewCollection msgAlternateViews = action.msgAlternateViews;
            Message graphApiMessage = action.graphApiMessage;
            // With no alternate views the message comes back unchanged, so a mail with neither a
            // body nor views gets no Body at all.
            if (!msgAlternateViews.Any())
            {
                return graphApiMessage;
            }
            // Only the first view is used and it is always treated as HTML; any further views are
            // ignored.
            AlternateView firstView = msgAlternateViews.First();
            byte[] htmlContent = _actionProcessor.Process(new ReadBytesFromStream(firstView.ContentStream));
            // The view's declared charset decides the decoding, with UTF-8 used when none is set;
            // an unknown charset name makes GetEncoding throw.
            graphApiMessage.Body = new ItemBody()
            {
                ContentType = BodyType.Html,
                Content = (string.IsNullOrEmpty(firstView.ContentType.CharSet) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(firstView.ContentType.CharSet)).GetString(htmlContent)
            };
            // Each linked resource becomes an inline attachment whose name and content ID are both
            // the resource's content ID.
            foreach (LinkedResource inlineResource in firstView.LinkedResources)
            {
                byte[] resourceContent = _actionProcessor.Process(new ReadBytesFromStream(inlineResource.ContentStream));
                graphApiMessage.Attachments.Add(new FileAttachment()
                {
                    ContentBytes = resourceContent,
                    ContentId = inlineResource.ContentId,
                    IsInline = true,
                    ContentType = inlineResource.ContentType.ToString(),
                    Name = inlineResource.ContentId
                });
            }
            return graphApiMessage;
        }
    }

    internal sealed class MapToGraphApiMessageHandler : IActionHandler<MapToGraphApiMessage, Message>
    {
        private readonly IActionProcessor _actionProcessor;

        public MapToGraphApiMessageHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public Message Invoke(MapToGraphApiMessage action)
        {
            MailMessage msg = action.msg;
            Message graphApiMessage = new Message();
            // Only To addresses are copied, without display names; CC and BCC recipients are not
            // carried over.
            List<Recipient> recipients = msg.To.Select(recipient => new Recipient
            {
                EmailAddress = new EmailAddress
                {
                    Address = recipient.Address
                }
            }).ToList();
            graphApiMessage.ToRecipients = recipients;
            graphApiMessage.Subject = msg.Subject;
            // The list must exist before ConvertMessageFromAlternateView runs, since that handler
            // adds inline resources to it.
            graphApiMessage.Attachments ??= new List<Attachment>();
            // A non-empty Body takes precedence over alternate views, and IsBodyHtml picks the
            // HTML or text body type.
            if (!string.IsNullOrEmpty(msg.Body))
            {
                graphApiMessage.Body = new ItemBody
                {
                    ContentType = msg.IsBodyHtml ? BodyType.Html : BodyType.Text,
                    Content = msg.Body
                };
            }
            else
            {
                _actionProcessor.Process(new ConvertMessageFromAlternateView(msg.AlternateViews, graphApiMessage));
            }
            foreach (MailAttachment attachment in msg.Attachments)
            {
                byte[] attachmentContent = _actionProcessor.Process(new ReadBytesFromStream(attachment.ContentStream));
                graphApiMessage.Attachments.Add(new FileAttachment
                {
                    Name = attachment.Name,
                    ContentType = attachment.ContentType.ToString(),
                    ContentBytes = attachmentContent
                });
            }
            return graphApiMessage;
        }
    }

    internal sealed class ReadBytesFromStreamHandler : IActionHandler<ReadBytesFromStream, byte[]>
    {
        public byte[] Invoke(ReadBytesFromStream action)
        {
            // Copies from the stream's current position to its end; the input stream is left open
            // and only the memory buffer is disposed.
            Stream input = action.input;
            using MemoryStream ms = new MemoryStream();
            input.CopyTo(ms);
            return ms.ToArray();
        }
    }
}
