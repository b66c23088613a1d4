/*
 * Wraps the incoming request document in a CreateConversionTask action and hands it to the action
 * processor; the output document and event data are not used.
 */
using System.Xml;

using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    internal class CreateConversionTaskMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateConversionTaskMethod(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new CreateConversionTask(inDom));
        }
    }
}
