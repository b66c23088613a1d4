using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.Mediator;
using Aras.Server.Conversion.Exceptions;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    /// <summary>
    /// Legacy converter run as creator and asynchronous; the task item is echoed back in the reply.
    /// </summary>
    internal class InvokeLegacyConverterAsCreatorMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public InvokeLegacyConverterAsCreatorMethod(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            (ConversionTask ctask, XmlElement itemNode) = _actionProcessor.Process(new InvokeStandardConverterSetUp(inDom, outDom));

            // sync: false is passed on as the action's nonblocking flag.
            _actionProcessor.Process(new InvokeStandardConverter(inDom, ctask, asCreator: true, sync: false));
            
            Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(itemNode, deep: true));
        }
    }
}
