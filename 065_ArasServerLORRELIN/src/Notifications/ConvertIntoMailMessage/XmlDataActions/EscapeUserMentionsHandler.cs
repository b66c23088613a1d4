/*
 * Rewrites each self-closing user_ref tag in a message as its label attribute wrapped in the given
 * start and end markers. It stops early when a tag has no closing "/>", no parsed node, or no
 * label.
 */
using System;
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;


namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
  internal sealed class EscapeUserMentionsHandler : IActionHandler<EscapeUserMentions, string>
  {
    public string Invoke(EscapeUserMentions action)
    {
      string message = action.SourceMessage;
      while (message.Contains("<user_ref"))
      {
        int mentionStartIndex = message.IndexOf("<user_ref", StringComparison.OrdinalIgnoreCase);
        // The search starts at the tag, so the first "/>" after it closes the tag. With none, -1
        // ends the loop.
        int mentionEndIndex = message.IndexOf("/>", mentionStartIndex, StringComparison.OrdinalIgnoreCase);
        if (mentionEndIndex <= mentionStartIndex)
          break;

        string mentionString = message.Substring(mentionStartIndex, mentionEndIndex + 2 - mentionStartIndex);

        var xmlDoc = BaseXml.CreateNewXMLDocument();
        xmlDoc.LoadXml(mentionString);
        if (xmlDoc.FirstChild == null)
          break;

        XmlAttribute userLabelAttribute = xmlDoc.FirstChild.Attributes["label"];
        if (userLabelAttribute == null || string.IsNullOrEmpty(userLabelAttribute.Value))
          break;

        string escapedString = GetUserMentionString(userLabelAttribute.Value, action);
        // Replace swaps every identical copy of this tag at once.
        message = message.Replace(mentionString, escapedString);
      }

      return message;
    }

    private static string GetUserMentionString(string userLabel, EscapeUserMentions action)
    {
      string startMentionTag = action.StartMentionTag;
      string endMentionTag = action.EndMentionTag;
      return startMentionTag + userLabel + endMentionTag;
    }
  }
}
