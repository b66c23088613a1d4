/*
 * Reads every path of a workflow process as a data set and wraps each record as a
 * WorkflowProcessPath for validation.
 */
using System.Collections.Generic;

using Aras.Workflow;
using Aras.Server.Workflow.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation;
using Aras.Server.Workflow.Abstractions.Internal.Activities.Validation.DataAccess;
using Aras.Server.Workflow.Common;

namespace Aras.Server.Workflow.Activities.Validation;

internal sealed class GetAllPathsHandler : Mediator.IActionHandler<GetAllPaths, List<WorkflowProcessPath>>
{
    private readonly Mediator.IActionProcessor _actionProcessor;

    public GetAllPathsHandler(Mediator.IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public List<WorkflowProcessPath> Invoke(GetAllPaths action)
    {
        // Returns null, not an empty list, when the process has no path records, so callers must
        // check for null.
        List<WorkflowProcessPath> paths = null;
        var result = _actionProcessor.Process(new GetAllPathsDataSet(action.ProcessId));
        if (!result.Eof)
        {
            paths = [];
            // Rewinds to the first record, then walks the set one record at a time until Eof.
            result.MoveFirst();
            while (!result.Eof)
            {
                paths.Add(WorkflowProcessPathHelper.ParseFromDataSetRecordAndWrapForValidation(result));
                result.MoveNext();
            }
        }

        return paths;
    }
}
