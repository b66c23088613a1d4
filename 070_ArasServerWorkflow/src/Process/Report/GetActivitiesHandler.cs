/*
 * Reads a process's activities from a data set as WorkflowActivity values holding id, name and
 * state.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess;

namespace Aras.Server.Workflow.Process.Report;

internal sealed class GetActivitiesHandler : IActionHandler<GetActivities, IEnumerable<WorkflowActivity>>
{
    private readonly IActionProcessor _actionProcessor;

    public GetActivitiesHandler(
        IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    public IEnumerable<WorkflowActivity>? Invoke(GetActivities action)
    {
        var ds = _actionProcessor.Process(new GetActivitiesDataSet(action.ProcessId));
        // An empty data set gives null rather than an empty sequence, so callers must check for
        // null before enumerating.
        if (ds.Eof)
        {
            return null;
        }

        return GetActivitiesEnumerator(ds);
    }

    private static IEnumerable<WorkflowActivity> GetActivitiesEnumerator(IInnovatorDataSet rs)
    {
        // The iterator is lazy and advances the shared data set, so rows are read only during
        // enumeration, and a second enumeration finds it already at Eof and yields nothing.
        while (!rs.Eof)
        {
            string name = rs.GetValue<string>("name");
            string state = rs.GetValue<string>("state");
            string id = rs.GetValue<string>("id");
            yield return new WorkflowActivity(id, name, state);
            rs.MoveNext();
        }
    }
}
