/*
 * Builds the HTML body of a notification e-mail. It loads the ItemType items the messages refer to
 * and turns the messages into an XML document. A series of actions then edits that document in
 * place. Finally it is transformed to HTML and set, together with the notification description,
 * into the stored e-mail template.
 */
using Aras.Mediator;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody;
using Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.Templates;

namespace Aras.Server.Lorrelin.Notifications.MailMessageBodyGenerator.MessageBody;

internal sealed class GenerateMessageBodyHandler(IActionProcessor actionProcessor) : IActionHandler<GenerateMessageBody, string>
{
    public string Invoke(GenerateMessageBody action)
    {
        var notificationDescription = action.NotificationDescription;
        var lorrelinMessages = action.LorrelinMessages;
        var itemTypeIds = action.ItemTypeIds;

        var itemTypeItems = actionProcessor.Process(new GetItemTypeItems(itemTypeIds));
        var messagesXmlDocument = actionProcessor.Process(new DataConverters.ConvertToXmlDocument(lorrelinMessages));

        // Each of these actions changes messagesXmlDocument itself and returns nothing used here.
        // The HTML conversion below must therefore run after all of them.
        actionProcessor.Process(new XmlDataActions.SetRightBorderColor(messagesXmlDocument, itemTypeItems));
        actionProcessor.Process(new XmlDataActions.SetUserNames(messagesXmlDocument));
        actionProcessor.Process(new XmlDataActions.SetLocalTime(messagesXmlDocument.SelectNodes("/Result/Item/message_created_on/text()")));
        actionProcessor.Process(new XmlDataActions.SetItemVersion(messagesXmlDocument, itemTypeItems));
        actionProcessor.Process(new XmlDataActions.SetLinkToItem(messagesXmlDocument, itemTypeItems));

        var messagesHtml = actionProcessor.Process(new DataConverters.ConvertXslToHtml(messagesXmlDocument));
        // Replace swaps every occurrence of each placeholder, not just the first.
        var messageBodyTemplate = actionProcessor.Process(new GetEmailBodyTemplate())
            .Replace("{Messages}", messagesHtml)
            .Replace("{NotificationDescription}", notificationDescription);

        return messageBodyTemplate;
    }
}
