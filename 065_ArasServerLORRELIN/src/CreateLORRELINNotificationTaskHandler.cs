/*
 * Creates a conversion task under the LORRELIN.Notification.Rule rule with the inbound XML as its
 * user data, then writes the returned task id into the outbound document as the result.
 */
#nullable enable
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Lorrelin.Abstractions.Internal.Notifications;

namespace Aras.Server.LORRELIN;

internal sealed class CreateLORRELINNotificationTaskHandler(IActionProcessor actionProcessor) : IActionHandler<CreateLORRELINNotificationTaskAction>
{
    public void Invoke(CreateLORRELINNotificationTaskAction action)
    {
        var xml = action.InDom;
        var resultXml = action.OutDom;

        var taskId = actionProcessor.Process(new CreateTask(xml.InnerXml, "LORRELIN.Notification.Rule"));

        actionProcessor.Process(new UpdateResultItem(resultXml, taskId));
    }
}
