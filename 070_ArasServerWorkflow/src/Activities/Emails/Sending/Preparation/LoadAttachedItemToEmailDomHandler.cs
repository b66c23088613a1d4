/*
 * Fills the email's XML document with the item attached to a workflow process, or with an empty
 * Item root when the process has no attachments.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments;

namespace Aras.Server.Workflow.Activities.Emails.Sending.Preparation;

[ExcludeFromCodeCoverage]
internal sealed class LoadAttachedItemToEmailDomHandler : IActionHandler<LoadAttachedItemToEmailDom>
{
    private readonly IActionProcessor _actionProcessor;
    private readonly IGetItem _getItem;

    public LoadAttachedItemToEmailDomHandler(IActionProcessor actionProcessor, IGetItem getItem)
    {
        _actionProcessor = actionProcessor;
        _getItem = getItem;
    }

    public void Invoke(LoadAttachedItemToEmailDom action)
    {
        var attachments = _actionProcessor.Process(new GetWorkflowAttachedItems(action.WorkflowProcessId));
        if (attachments == null)
        {
            // With no attachments the document still gets a fresh empty Item root rather than
            // keeping its earlier content.
            action.EmailDom.LoadXml("<Item/>");
            return;
        }

        // The first attached item supplies the item type; with several attachments a separate
        // action picks the current id among them using that item's table name, and with exactly
        // one its own id is used.
        var workflowAttachedItems = attachments.ToArray();
        var attachedItem = workflowAttachedItems[0];
        var currentAttachedItemId = workflowAttachedItems.Length > 1
            ? _actionProcessor.Process(new GetCurrentAttachedItemId(workflowAttachedItems, attachedItem.SourceItTableName))
            : attachedItem.Id;

        // The fetched item is written into action.EmailDom, passed as the last argument.
        _getItem.GetSingleItem(attachedItem.SourceItName, currentAttachedItemId, null, action.EmailDom);
    }
}
