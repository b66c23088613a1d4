/*
 * Follows the same flow as the creator variant, but with AsCreator false: set-up yields the task
 * and request node, the standard converter runs in nonblocking mode, and the request item is
 * echoed into the output SOAP body.
 */
using System.Xml;

using Aras.ConversionFramework.Models;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Conversion.Activities
{
    internal class InvokeLegacyConverterMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public InvokeLegacyConverterMethod(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            (ConversionTask ctask, XmlElement itemNode) = _actionProcessor.Process(new InvokeStandardConverterSetUp(inDom, outDom));

            // Nonblocking mode is the only difference from InvokeStandardConverterMethod, which
            // makes the same call with it off.
            _actionProcessor.Process(new InvokeStandardConverter(inDom, ctask, AsCreator: false, EnableNonblockingMode: true));
            
            Soap.MakeBordersImplementation(outDom).AppendChild(outDom.ImportNode(itemNode, deep: true));
        }
    }
}
