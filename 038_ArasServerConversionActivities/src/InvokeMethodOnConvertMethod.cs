/*
 * Builds the conversion task from the request, queues its OnConvert method through
 * InvokeMethodOnConvert, and then echoes the request item into the output envelope. Because that
 * handler works in the background, the response is written before the method has run.
 */
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.ConversionFramework.Models.DAL;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    internal class InvokeMethodOnConvertMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public InvokeMethodOnConvertMethod(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }
        
        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            (ConversionTask ctask, XmlElement itemNode) = _actionProcessor.Process(new InvokeStandardConverterSetUp(inDom, outDom));

            _actionProcessor.Process(new InvokeMethodOnConvert(ctask));

            Soap.MakeBordersImplementation(outDom)
                .AppendChild(outDom.ImportNode(itemNode, deep: true));
        }
    }
}
