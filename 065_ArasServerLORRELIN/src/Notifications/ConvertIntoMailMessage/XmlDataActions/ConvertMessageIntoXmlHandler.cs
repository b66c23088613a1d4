/*
 * Builds an XML document under a "root" element by consuming the message from the front. On each
 * pass it does one of three things: it hands the next mention marker to ParseMentionNode, which
 * returns the text left after the mention; it emits the text before the next CRLF followed by a
 * new_line element; or it emits all the remaining text as one text element. Marker and break
 * searches ignore case.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using AppendTextNode = Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.AppendTextNode;


namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
  internal sealed class ConvertMessageIntoXmlHandler : IActionHandler<ConvertMessageIntoXml, XmlDocument>
  {
    private readonly IActionProcessor _actionProcessor;

    public ConvertMessageIntoXmlHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public XmlDocument Invoke(ConvertMessageIntoXml action)
    {
      string messageContent = action.MessageContent;
      string startMentionTag = action.StartMentionTag;
      string endMentionTag = action.EndMentionTag;
      var xmlData = BaseXml.CreateNewXMLDocument();
      xmlData.AppendChild(xmlData.CreateElement("root"));

      while (!string.IsNullOrEmpty(messageContent))
      {
        // Only CRLF counts as a break, so a bare LF stays inside a text element.
        int endLineTagIndex = messageContent.IndexOf("\r\n", StringComparison.OrdinalIgnoreCase);

        int mentionTagStartIndex = messageContent.IndexOf(startMentionTag, StringComparison.OrdinalIgnoreCase);
        if (mentionTagStartIndex > -1)
        {
          // A mention is parsed only if it starts before the next break. For
          // "a\r\n@startUserMention…", the break at 1 comes before the marker at 3, so "a" and a
          // new_line are emitted first.
          if (endLineTagIndex == -1 || endLineTagIndex > mentionTagStartIndex)
          {
            messageContent = _actionProcessor.Process(new ParseMentionNode(xmlData, messageContent,
              mentionTagStartIndex, startMentionTag, endMentionTag));
          }
          else
          {
            _actionProcessor.Process(new AppendTextNode(xmlData, messageContent.Substring(0, endLineTagIndex)));
            AppendNewLine(xmlData);
            messageContent = messageContent.Substring(endLineTagIndex + 2);
          }
        }
        else if (endLineTagIndex > -1)
        {
          // A CRLF at index 0 (an empty line) adds only a new_line, with no empty text element.
          if (endLineTagIndex > 0)
          {
            _actionProcessor.Process(new AppendTextNode(xmlData, messageContent.Substring(0, endLineTagIndex)));
          }

          AppendNewLine(xmlData);
          messageContent = messageContent.Substring(endLineTagIndex + 2);
        }
        else
        {
          _actionProcessor.Process(new AppendTextNode(xmlData, messageContent));
          messageContent = string.Empty;
        }
      }

      return xmlData;
    }

    private static void AppendNewLine(XmlDocument document)
    {
      XmlElement newLineElement = CreateNewLineElement(document);
      document.DocumentElement.AppendChild(newLineElement);
    }

    private static XmlElement CreateNewLineElement(XmlDocument document)
    {
      return document.CreateElement("new_line");
    }
  }
}
