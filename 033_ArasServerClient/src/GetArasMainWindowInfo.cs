/*
 * Runs as an internal server method that passes the request document, output document and event
 * data together as one GetArasMainWindowInfoMain action to the mediator's action processor.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;

namespace Aras.Server.Client
{
    internal class GetArasMainWindowInfo : IInternalMethod
    {
        public GetArasMainWindowInfo(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Main(
            XmlDocument inDom,
            XmlDocument outDom,
            object eventData)
        {
            _actionProcessor.Process(new GetArasMainWindowInfoMain(inDom, outDom, eventData));
        }

        private readonly IActionProcessor _actionProcessor;
    }
}
