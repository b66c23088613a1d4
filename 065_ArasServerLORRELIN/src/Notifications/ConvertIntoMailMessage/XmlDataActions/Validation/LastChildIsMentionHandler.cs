using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation
{
    internal sealed class LastChildIsMentionHandler : IActionHandler<LastChildIsMention, bool>
    {
        private readonly IActionProcessor _actionProcessor;

        public LastChildIsMentionHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public bool Invoke(LastChildIsMention action)
        {
            var document = action.Document;
            // The last child is checked before the null test runs. An empty document element
            // passes null to IsUserMentionNode, so the null check here does not guard that call.
            var isMentionNode = _actionProcessor.Process(new IsUserMentionNode(document.DocumentElement.LastChild));
            return document.DocumentElement.LastChild != null && isMentionNode;
        }
    }
}
