/*
 * Asks the action processor whether notifications are disabled and, if they are, returns without
 * touching outDom. Otherwise it forwards both documents as a CreateLORRELINNotificationTaskAction.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN
{
    internal class CreateLORRELINNotificationTask : IInternalMethod
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateLORRELINNotificationTask(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        void IInternalMethod.Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var notificationsDisabled = _actionProcessor.Process(new IsNotificationsDisabled());
            if (notificationsDisabled)
            {
                // outDom is left exactly as the caller passed it.
                return;
            }

            _actionProcessor.Process(new CreateLORRELINNotificationTaskAction(inDom, outDom));
        }
    }
}
