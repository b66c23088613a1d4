/*
 * Exposes a server method that wraps its input and output XML documents in a GetFMGMessagesAction
 * and passes it to the injected action processor, which runs the handler registered for that
 * action.
 */
#region Using libraries

using Aras.Mediator;
using Aras.Server.Core;
using System.Xml;

#endregion
namespace Aras.Server.LORRELIN
{
    /// <summary> 
    /// GetFMGMessages method.
    /// </summary>
    internal class GetFMGMessages : Aras.Server.Core.IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public GetFMGMessages(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        #region IInternalMethod Members

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new GetFMGMessagesAction(inDom, outDom));
        }

        #endregion
    }
}
