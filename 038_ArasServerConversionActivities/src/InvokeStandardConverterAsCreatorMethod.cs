/*
 * Sets up the conversion task from the request, runs the standard converter as creator with
 * nonblocking mode off, and returns the request item in the response. An exception from set-up or
 * conversion leaves outDom without the echoed item.
 */
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    internal class InvokeStandardConverterAsCreatorMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public InvokeStandardConverterAsCreatorMethod(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            (ConversionTask ctask, XmlElement itemNode) = _actionProcessor.Process(new InvokeStandardConverterSetUp(inDom, outDom));

            _actionProcessor.Process(new InvokeStandardConverter(inDom, ctask, AsCreator: true, EnableNonblockingMode: false));
            
            Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(itemNode, deep: true));
        }
    }
}
