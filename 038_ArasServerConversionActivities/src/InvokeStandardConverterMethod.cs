/*
 * Handles a blocking, non-creator conversion: set-up yields the task and request node, the
 * standard converter runs with nonblocking mode off, and the request item is then copied into the
 * output SOAP body.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    internal class InvokeStandardConverterMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public InvokeStandardConverterMethod(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var (ctask, itemNode) = _actionProcessor.Process(new InvokeStandardConverterSetUp(inDom, outDom));

            _actionProcessor.Process(new InvokeStandardConverter(inDom, ctask, AsCreator: false, EnableNonblockingMode: false));

            Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(itemNode, deep: true));
        }
    }
}
