/*
 * Answers the XSL template request by reading the template property of one fixed
 * SecureMessageViewTemplate item through GetItemProperty. The stylesheet is therefore kept on the
 * server as item data, and a failed read surfaces as the exception GetItemProperty throws.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.Templates;

internal sealed class GetMessageXslTemplateHandler(IActionProcessor actionProcessor) : IActionHandler<GetMessageXslTemplate, string>
{
    // It is ID of related SecureMessageViewTemplate item
    private const string ItemType = "SecureMessageViewTemplate";
    private const string ItemId = "D4D8BD6555CB4CD6888F2987F7F72DBA";
    private const string ItemProperty = "template";

    public string Invoke(GetMessageXslTemplate action) =>
        actionProcessor.Process(new GetItemProperty(ItemType, ItemId, ItemProperty));
}
