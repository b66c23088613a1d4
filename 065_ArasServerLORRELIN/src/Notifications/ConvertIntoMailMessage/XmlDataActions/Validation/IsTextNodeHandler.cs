/*
 * Reports whether a node is a text node by matching its name, in any letter case, against TEXT.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation
{
    internal sealed class IsTextNodeHandler : IActionHandler<IsTextNode, bool>
    {
        public bool Invoke(IsTextNode action)
        {
            return action.Node.Name.ToUpperInvariant() == "TEXT";
        }
    }
}
