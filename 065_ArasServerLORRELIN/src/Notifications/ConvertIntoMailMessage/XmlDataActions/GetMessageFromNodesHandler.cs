/*
 * Joins the inner text of the document element's children from StartIndex up to, but not
 * including, EndIndex. Text nodes are copied as they are, and any other node goes through
 * GetUserMentionTag.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
    internal sealed class GetMessageFromNodesHandler : IActionHandler<GetMessageFromNodes, string>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetMessageFromNodesHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public string Invoke(GetMessageFromNodes action)
        {
            var document = action.Document;
            var startIndex = action.StartIndex;
            var endIndex = action.EndIndex;
            var message = string.Empty;
            // When StartIndex is not below EndIndex, for example 2 and 2, the loop does not run
            // and an empty string is returned.
            for (int i = startIndex; i < endIndex; i++)
            {
                var node = document.DocumentElement.ChildNodes[i];
                var isTextNode = _actionProcessor.Process(new IsTextNode(node));
                message += isTextNode ? node.InnerText : _actionProcessor.Process(new GetUserMentionTag(node.InnerText));
            }

            return message;
        }
    }
}
