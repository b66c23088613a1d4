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
            // The null test runs before the last child is checked. An empty document element
            // is not passed to IsUserMentionNode, so the null check here guards that call.
            var isMentionNode = document.DocumentElement.LastChild != null && _actionProcessor.Process(new IsUserMentionNode(document.DocumentElement.LastChild));
            return isMentionNode;
        }
    }
}
