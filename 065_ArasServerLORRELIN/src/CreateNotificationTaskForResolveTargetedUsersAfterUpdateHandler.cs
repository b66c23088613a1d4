/*
 * Stores the target users as JSON in the secure message's target_users property, then schedules a
 * task named "LORRELIN.UpdateNotification.Rule" whose payload is the message's XML. The property
 * is set on the caller's Item before its XML is read, so the task payload carries the user list.
 */
using Aras.IOM;
using Aras.Mediator;
using Newtonsoft.Json;

namespace Aras.Server.LORRELIN
{
    internal sealed class CreateNotificationTaskForResolveTargetedUsersAfterUpdateHandler : IActionHandler<CreateNotificationTaskForResolveTargetedUsersAfterUpdate>
    {
        private readonly IActionProcessor _actionProcessor;

        public CreateNotificationTaskForResolveTargetedUsersAfterUpdateHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public void Invoke(CreateNotificationTaskForResolveTargetedUsersAfterUpdate action)
        {
            Item secureMessage = action.SecureMessage;
            var targetUsers = JsonConvert.SerializeObject(action.TargetUsers);

            secureMessage.setProperty("target_users", targetUsers);

            _actionProcessor.Process(new CreateTask(secureMessage.dom.OuterXml, "LORRELIN.UpdateNotification.Rule"));
        }
    }
}
