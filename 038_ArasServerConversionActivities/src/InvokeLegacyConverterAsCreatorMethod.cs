/*
 * Builds the conversion task from the request, sends it to the standard converter as creator in
 * nonblocking mode, and copies the request item into the response envelope. It differs from
 * InvokeLegacyConverterMethod only in the creator flag.
 */
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.Mediator;
using Aras.Server.Conversion.Exceptions;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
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

            // Asynchronous: the conversion server only queues the task and posts its result back later.
            _actionProcessor.Process(new InvokeStandardConverter(inDom, ctask, AsCreator: true, EnableNonblockingMode: true));
            
            // The imported node is the incoming request item, so the caller gets back its own item
            // rather than any converter output.
            Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(itemNode, deep: true));
        }
    }
}
