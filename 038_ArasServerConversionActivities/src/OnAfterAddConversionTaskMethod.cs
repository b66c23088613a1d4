/*
 * Server method entry point that wraps the incoming and outgoing XML documents in an
 * OnAfterAddConversionTask action and hands it to the injected action processor, ignoring the
 * event data.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    internal class OnAfterAddConversionTaskMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public OnAfterAddConversionTaskMethod(
            IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(
            XmlDocument inDom,
            XmlDocument outDom,
            object eventData)
        {
            _actionProcessor.Process(new OnAfterAddConversionTask(inDom, outDom));
        }
    }
}
