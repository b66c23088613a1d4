/*
 * Server method entry point that wraps only the incoming XML document in a
 * SendOnCreateTaskNotification action and passes it to the action processor; the output document
 * and event data are not used.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Conversion.Activities
{
    internal class SendOnCreateTaskNotificationMethod : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public SendOnCreateTaskNotificationMethod(
            IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(
            XmlDocument inDom,
            XmlDocument outDom,
            object eventData)
        {
            _actionProcessor.Process(new SendOnCreateTaskNotification(inDom));
        }
    }
}
