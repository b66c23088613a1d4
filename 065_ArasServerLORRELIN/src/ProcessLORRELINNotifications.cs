/*
 * Server method entry point that wraps the incoming request document in a
 * ProcessLORRELINNotificationsAction and hands it to the action processor; outDom and eventData
 * are not used.
 */
using Aras.IOM;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;
using Newtonsoft.Json;
using System.Xml;

namespace Aras.Server.LORRELIN
{
    internal class ProcessLORRELINNotifications : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public ProcessLORRELINNotifications(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        /// <summary>
        /// Implemented explicitly, so Main is reachable only through an IInternalMethod reference.
        /// </summary>
        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            _actionProcessor.Process(new ProcessLORRELINNotificationsAction(inDom));
        }
    }
}
