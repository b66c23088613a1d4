/*
 * Renders a user mention as a blue span, HTML-encoding the label first so its characters show as
 * text rather than markup.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions;
using System.Net;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions
{
  internal sealed class GetUserMentionTagHandler : IActionHandler<GetUserMentionTag, string>
  {
    public string Invoke(GetUserMentionTag action)
    {
      string label = WebUtility.HtmlEncode(action.UserLabel);
      return $"<span style='color:#1066cf;'>{label}</span>";
    }
  }
}
