/*
 * Internal server method that wraps the request and response documents in a
 * CreateLORRELINEmailDigestNotificationTaskAction and hands it to the action processor, ignoring
 * eventData.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
    internal class CreateLORRELINEmailDigestNotificationTask : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateLORRELINEmailDigestNotificationTask(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new CreateLORRELINEmailDigestNotificationTaskAction(inDom, outDom));
        }
    }
}
