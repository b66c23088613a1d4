/*
 * Collects one digest notification entry node per target user into a single AML document, then
 * applies it in one applyAML call and raises an error result as an exception.
 */
using Aras.Mediator;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.Server.LORRELIN;

internal sealed class CreateEmailDigestNotificationEntriesHandler(IActionProcessor actionProcessor) : IActionHandler<CreateEmailDigestNotificationEntries>
{
    public void Invoke(CreateEmailDigestNotificationEntries action)
    {
        var messageNode = action.MessageNd;
        var targetUsers = action.TargetUsers;
        var inn = action.Innovator;
        var aml = BaseXml.CreateNewXMLDocument("<AML></AML>");

        foreach (var targetUser in targetUsers)
        {
            var emailDigestNotificationEntryNode = actionProcessor.Process(new GetEmailDigestNotificationEntryNode(
                messageNode,
                targetUser));

            // The node belongs to another document, so it is imported deeply with its children
            // before being appended.
            aml.DocumentElement!.AppendChild(aml.ImportNode(emailDigestNotificationEntryNode, true));
        }
        
        var item = inn.applyAML(aml.OuterXml);
        if (item.isError())
        {
            throw new InnovatorServerException(item.dom);
        }
    }
}
