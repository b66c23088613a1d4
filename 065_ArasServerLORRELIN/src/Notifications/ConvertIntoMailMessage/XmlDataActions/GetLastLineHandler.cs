/*
 * Builds the text of the final line from the document element's children. GetMessageFromNodes
 * joins the children from the start index up to, but not including, the last child. The last
 * child's text is then added, passed through GetUserMentionTag when LastChildIsMention reports a
 * user mention.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.HtmlDataActions;
using Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions.Validation;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions
{
    internal sealed class GetLastLineHandler : IActionHandler<GetLastLine, string>
    {
        private readonly IActionProcessor _actionProcessor;
            
        public GetLastLineHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public string Invoke(GetLastLine action)
        {
            var document = action.Document;
            var startChildIndex = action.StartChildIndex;
            var currentLine = action.CurrentLine;
            var message = _actionProcessor.Process(new GetMessageFromNodes(document, startChildIndex, document.DocumentElement.ChildNodes.Count - 1));
            // An empty message means no children came before the last one, for example start index
            // 3 with 4 children. In that case the caller's current line is used instead, wrapped
            // as a mention if the last child is one.
            if (string.IsNullOrEmpty(message))
            {
                var lastChildIsMention = _actionProcessor.Process(new LastChildIsMention(document));
                if (lastChildIsMention)
                    return _actionProcessor.Process(new GetUserMentionTag(currentLine));
                else
                    return currentLine;
            }

            if (_actionProcessor.Process(new LastChildIsMention(document)))
                return message + _actionProcessor.Process(new GetUserMentionTag(document.DocumentElement.LastChild.InnerText));
            return message + document.DocumentElement.LastChild.InnerText;
        }
    }
}
