/*
 * Builds an HTML preview of message lines, HTML-encoding each line and joining them with <br/>.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions;
using System;
using System.Linq;
using System.Net;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions
{
  internal sealed class GetMailMessageHtmlHandler : IActionHandler<GetMailMessageHtml, string>
  {
    public string Invoke(GetMailMessageHtml action)
    {
      var lines = action.Lines;
      var maxLineLength = action.MaxLineLength;
      if (lines.Count <= 3)
      {
        return string.Join("<br/>", lines.Select(line => WebUtility.HtmlEncode(line)).ToArray());
      }
      // Longer messages show only three lines. The third line is cut to maxLineLength minus 10
      // characters (the suffix's 9 plus one), for example 40 when maxLineLength is 50, and " ...
      // More" is appended.
      var result = WebUtility.HtmlEncode(lines[0]) + "<br/>" + WebUtility.HtmlEncode(lines[1]) + "<br/>";
      if (lines[2].Length > maxLineLength - " ... More".Length - 1)
      {
        result += WebUtility.HtmlEncode(lines[2].Substring(0, maxLineLength - " ... More".Length - 1));
      }
      else
      {
        result += WebUtility.HtmlEncode(lines[2]);
      }
      return result + " ... More";
    }
  }
}
