using Aras.Mediator;
using System;
using System.Xml;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
    internal sealed class ParseMentionNodeHandler : IActionHandler<ParseMentionNode, string>
    {
        private readonly IActionProcessor _actionProcessor;

        public ParseMentionNodeHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        /// <summary>
        /// Appends the text before the mention and a user_mention node to the document. Returns the
        /// rest of sourceLine after the end tag so the caller can keep parsing.
        /// </summary>
        public string Invoke(ParseMentionNode action)
        {
            var xmlDocument = action.XmlDocument;
            var startMentionTag = action.StartMentionTag;
            var endMentionTag = action.EndMentionTag;
            var sourceLine = action.SourceLine;
            var startMentionIndex = action.StartMentionIndex;

            // The end tag is searched after the start tag, so the computed length is never negative.
            var endMentionIndex = sourceLine.IndexOf(endMentionTag, startMentionIndex + startMentionTag.Length, StringComparison.OrdinalIgnoreCase);

            // without an end tag the text up to the end of the start tag is kept as plain text
            if (endMentionIndex < 0)
            {
                _actionProcessor.Process(new AppendTextNode(xmlDocument, sourceLine.Substring(0, startMentionIndex + startMentionTag.Length)));
                return sourceLine.Substring(startMentionIndex + startMentionTag.Length);
            }

            // get text between start and end mention tags
            var endIndex =  endMentionIndex - startMentionIndex - startMentionTag.Length;
            // Example: start tag "<m>" at index 5 and end tag at index 12 give a length of 12 - 5
            // - 3 = 4, the mention id.
            var mentionId = sourceLine.Substring(startMentionIndex + startMentionTag.Length, endIndex);

            // add special node with text from begin of the line befor mention
            if (startMentionIndex > 0)
            {
                _actionProcessor.Process(new AppendTextNode(xmlDocument, sourceLine.Substring(0, startMentionIndex)));
            }

            // add special node with userId in mention
            var mentionNode = xmlDocument.CreateElement("user_mention");
            mentionNode.InnerText = mentionId;
            xmlDocument.DocumentElement.AppendChild(mentionNode);
            sourceLine = sourceLine.Substring(endMentionIndex + endMentionTag.Length);

            return sourceLine;
        }
    }
}
