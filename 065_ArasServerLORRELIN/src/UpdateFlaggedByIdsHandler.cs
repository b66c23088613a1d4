/*
 * Updates who has flagged a secure message. The internal method wraps its input and output
 * documents in an action and hands it to the action processor. The handler then sends a chain of
 * actions through the processor: a license check, then fetches of the message, the current user
 * and the flag. It passes these to the update and copies the result into the output document.
 */
using Aras.Server.Core;
using Aras.Mediator;
using Aras.Server.Lorrelin.LorrelinManager;
using Aras.Server.Lorrelin.LorrelinManager.SecureMessage;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal class UpdateFlaggedByIds : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public UpdateFlaggedByIds(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new UpdateFlaggedByIdsAction(inDom, outDom));
        }
    }


    sealed class UpdateFlaggedByIdsHandler :
        IActionHandler<UpdateFlaggedByIdsAction>
    {
        private readonly IActionProcessor _actionProcessor;

        public UpdateFlaggedByIdsHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(UpdateFlaggedByIdsAction action)
        {
            var inDom = action.InDom;
            var outDom = action.OutDom;

            // The license action runs before any fetch or change.
            _actionProcessor.Process(new EnsureConsumeLicense());

            var xmlMessageNode = _actionProcessor.Process(new GetMessageItem(inDom));

            // GetUserItemHandler overwrites the id with the logged-on user's id, so this request
            // always reads the current user and selects only keyed_name.
            string requestUserXml = "<Item type='User' action='get' select='keyed_name'/>";
            var xmlUserNode = _actionProcessor.Process(new GetUserItem(requestUserXml));

            // True means "1" or "+1" and false means "-1". Any other value throws here, after both
            // fetches have already run.
            var flag = _actionProcessor.Process(new GetFlag(inDom));

            var updateResult = _actionProcessor.Process(
                new UpdateSecureMessageFlaggedByIds(xmlUserNode, xmlMessageNode, flag)
            );

            // The output is cleared first so that it holds only the update's result.
            outDom.RemoveAll();
            // ImportNode with deep set to true copies the whole result tree into outDom, since a
            // node from another document cannot be appended directly.
            outDom.AppendChild(outDom.ImportNode(updateResult.DocumentElement, true));
        }
    }
}
