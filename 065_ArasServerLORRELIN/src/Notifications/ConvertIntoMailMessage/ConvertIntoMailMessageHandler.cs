/*
 * Turns a raw notification message into mail HTML through a fixed chain of actions sent to the
 * injected processor. The chain swaps user_ref mentions for marker pairs, XML-escapes the text,
 * builds an XML tree of text, mention and line-break nodes, splits it into lines, then renders
 * HTML. A null or empty message is returned as is.
 */
using Aras.Mediator;
using Aras.Server.Core;


namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage
{
  internal sealed class ConvertIntoMailMessageHandler : IActionHandler<ConvertIntoMailMessage, string>
  {
    private const int MaxLineLength = 109;
    private const string EndMentionTag = "@endUserMention";
    private const string StartMentionTag = "@startUserMention";

    private readonly IActionProcessor _actionProcessor;

    public ConvertIntoMailMessageHandler(IActionProcessor actionProcessor)
    {
      _actionProcessor = actionProcessor;
    }

    public string Invoke(ConvertIntoMailMessage action)
    {
      string content = action.SourceMessage;
      if (string.IsNullOrEmpty(content))
        return content;

      content = _actionProcessor.Process(new XmlDataActions.EscapeUserMentions(
        content, StartMentionTag, EndMentionTag));

      // Mentions are swapped for markers before this escape, so the user_ref tags are found while
      // their markup is still unescaped.
      content = content.EscapeXml();

      var xmlData = _actionProcessor.Process(new XmlDataActions.ConvertMessageIntoXml(
        content, StartMentionTag, EndMentionTag));

      var splitMessage = _actionProcessor.Process(new XmlDataActions.SplitIntoLines(xmlData, MaxLineLength));

      return _actionProcessor.Process(new HtmlDataActions.GetMailMessageHtml(splitMessage, MaxLineLength));
    }
  }
}
