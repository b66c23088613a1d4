/*
 * Answers the template request by reading the body_html property of one fixed EMail Message item
 * through GetItemProperty. The message body handler then replaces {Messages} and
 * {NotificationDescription} in the text.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.Templates;

internal sealed class GetEmailBodyTemplateHandler(IActionProcessor actionProcessor) : IActionHandler<GetEmailBodyTemplate, string>
{
    // It is ID of related EMail Message item
    private const string ItemType = "EMail Message";
    private const string ItemId = "21FF528AFB51472DA7A6BE94DD904339";
    private const string ItemProperty = "body_html";

    public string Invoke(GetEmailBodyTemplate action) =>
        actionProcessor.Process(new GetItemProperty(ItemType, ItemId, ItemProperty));
}
