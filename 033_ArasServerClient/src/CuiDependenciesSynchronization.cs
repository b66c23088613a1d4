/*
 * Runs as an internal server method that wraps the request document in a
 * CuiDependenciesSynchronizationMain action and passes it to the mediator's action processor; the
 * output document and event data are not used.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Client.Abstractions.Internal;
using Aras.Server.Core;

namespace Aras.Server.Client
{
    internal class CuiDependenciesSynchronization : IInternalMethod
    {
        private readonly Aras.Mediator.IActionProcessor _actionProcessor;

        public CuiDependenciesSynchronization(Aras.Mediator.IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new CuiDependenciesSynchronizationMain(inDom));
        }
    }
}
