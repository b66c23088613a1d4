/*
 * Reports whether a node is a user mention by matching its name, in any letter case, against
 * USER_MENTION.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation
{
    internal sealed class IsUserMentionNodeHandler : IActionHandler<IsUserMentionNode, bool>
    {
        public bool Invoke(IsUserMentionNode action)
        {
            return action.Node.Name.ToUpperInvariant() == "USER_MENTION";
        }
    }
}
