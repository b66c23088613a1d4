/*
 * Server entry point that wraps the input and output documents in a GetMessagesForItemsAction and
 * hands it to the action processor. It does not use eventData.
 */
using System.Xml;
using Aras.Server.Core;
using Aras.Mediator;

namespace Aras.Server.LORRELIN
{
    internal class GetMessagesForItems : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;
        
        public GetMessagesForItems(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new GetMessagesForItemsAction(inDom, outDom));
        }
    }
}
