using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation;
using System.Collections.Generic;
using System.Xml;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
    internal sealed class SplitIntoLinesHandler : IActionHandler<SplitIntoLines, List<string>>
    {
        private readonly IActionProcessor _actionProcessor;

        public SplitIntoLinesHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        /// <summary>
        /// Walks the children and emits a line whenever the running length would exceed
        /// maxLineLength, or when a new-line node is found. startChildIndex marks the first node of
        /// the current line, and line holds its plain text length.
        /// </summary>
        public List<string> Invoke(SplitIntoLines action)
        {
            var xmlDoc = action.Document;
            var maxLineLength = action.MaxLineLength;
            var lines = new List<string>();
            var line = string.Empty;
            var startChildIndex = 0;
            for (var childIndex = 0; childIndex < xmlDoc.DocumentElement.ChildNodes.Count; childIndex++)
            {
                var child = xmlDoc.DocumentElement.ChildNodes[childIndex];

                // If node is "text", just append to current line
                if (_actionProcessor.Process(new IsTextNode(child)))
                {
                    var line2 = line + child.InnerText;
                    if (line2.Length > maxLineLength)
                    {
                        var message = _actionProcessor.Process(new GetMessageFromNodes(xmlDoc, startChildIndex, childIndex));
                        // The chunk fills the finished line up to the limit.
                        // Example: limit 10 with 4 characters already on the line leaves a
                        // 6-character chunk. If line is already at the limit the chunk is empty
                        // and the whole text moves to the next line.
                        var lastChunkLength = maxLineLength - line.Length;

                        // add first chunk of node text to current line, then finish that line
                        lines.Add(message + child.InnerText.Substring(0, lastChunkLength));

                        // add another node with last chunk of original text
                        var newNode = _actionProcessor.Process(new CreateTextElement(xmlDoc));
                        newNode.InnerText = child.InnerText.Substring(lastChunkLength);
                        // The remainder is inserted as the next sibling, so the loop, which
                        // re-reads Count on every pass, handles it as a new text node and may
                        // split it again.
                        xmlDoc.DocumentElement.InsertAfter(newNode, child);

                        // next node will have new line
                        startChildIndex = childIndex + 1;
                        line = string.Empty;
                    }
                    else
                    {
                        line = line2;
                    }
                }

                if (_actionProcessor.Process(new IsUserMentionNode(child)))
                {
                    var line2 = line + child.InnerText;
                    if (line2.Length > maxLineLength)
                    {
                        var message = _actionProcessor.Process(new GetMessageFromNodes(xmlDoc, startChildIndex, childIndex));
                        lines.Add(message);

                        // An overflowing mention is never split. It moves whole to the next line,
                        // and its raw id counts toward the length instead of its rendered tag.
                        line = child.InnerText;

                        // current node starts new line
                        startChildIndex = childIndex;
                    }
                    else
                    {
                        line = line2;
                    }
                }

                if (IsNewLineNode(child))
                {
                    var message = _actionProcessor.Process(new GetMessageFromNodes(xmlDoc, startChildIndex, childIndex));
                    lines.Add(message);

                    // next node will have new line
                    startChildIndex = childIndex + 1;
                    line = string.Empty;
                }
            }

            // Lines that are still open after the last child are flushed through GetLastLine. An
            // empty trailing line adds nothing.
            if (!string.IsNullOrEmpty(line))
            {
                var message = _actionProcessor.Process(new GetLastLine(xmlDoc, startChildIndex, line));
                lines.Add(message);
            }

            return lines;
        }

        private static bool IsNewLineNode(XmlNode node)
        {
            return node.Name.ToUpperInvariant() == "NEW_LINE";
        }
    }
}
