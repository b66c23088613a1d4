/*
 * Reads the items attached to a workflow process through a data-set action and maps each row to a
 * WorkflowAttachedItem holding its id, instance data and item type name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.DBClasses;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation.Attachments.DataAccess;
using System.Collections.Generic;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

namespace Aras.Server.Workflow.Activities.Emails.Sending.Preparation.Attachments;

[ExcludeFromCodeCoverage]
internal sealed class GetWorkflowAttachedItemsHandler : IActionHandler<GetWorkflowAttachedItems, IEnumerable<WorkflowAttachedItem>>
{
    private readonly IActionProcessor _actionProcessor;

    public GetWorkflowAttachedItemsHandler(IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public IEnumerable<WorkflowAttachedItem> Invoke(GetWorkflowAttachedItems action)
    {
        var dataSet = _actionProcessor.Process(new GetWorkflowAttachedItemDataSet(action.WorkflowProcessId));
        // An empty data set yields null, not an empty sequence; LoadAttachedItemToEmailDomHandler
        // checks for that null to load an empty Item.
        if (dataSet.Eof)
        {
            return null;
        }

        // Select runs the row mapping only when the caller enumerates the result, as the ToArray
        // call in LoadAttachedItemToEmailDomHandler does.
        return dataSet.Enumerate().Select(rs =>
        {
            var instanceDataStr = rs.GetValue<string>("InstanceData");
            var sourceItTableName = rs.GetValue<string>("ItemTypeName");
            return new WorkflowAttachedItem(rs.GetValue<string>("id"), instanceDataStr, sourceItTableName);
        });
    }
}
