/*
 * Yields one report row for each assignment of an activity, turning identity ids into aliases and
 * filling missing values with a single space.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.Assignments;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess;

namespace Aras.Server.Workflow.Process.Report;

internal sealed class GetActivityAssignmentsHandler : IActionHandler<GetActivityAssignments, IEnumerable<WorkflowActivityAssignment>>
{
    private readonly IActionProcessor _actionProcessor;

    public GetActivityAssignmentsHandler(
        IActionProcessor actionProcessor)
    {
        _actionProcessor = actionProcessor;
    }

    /// <summary>
    /// Because the method contains yield return, even the data set query runs only when the result
    /// is first enumerated.
    /// </summary>
    public IEnumerable<WorkflowActivityAssignment> Invoke(GetActivityAssignments action)
    {
        var rs = _actionProcessor.Process(new GetActivityAssignmentsDataSet(action.ActivityId));
        while (!rs.Eof)
        {
            string identityName = " ";
            string closedByName = " ";
            string closedOnStr = " ";

            // Apostrophes become spaces, so "don't" comes out as "don t", and a null value becomes
            // a single space.
            string path = (rs.GetValue<string>("path") ?? " ").Replace("'", " ");
            string comments = (rs.GetValue<string>("comments") ?? " ").Replace("'", " ");

            if (!rs.IsNull("related_id"))
            {
                string identityId = rs.GetValue<string>("related_id");
                // When no alias is found, the raw identity id is shown instead.
                identityName = _actionProcessor.Process(new GetAssignmentIdentityAlias(identityId)) ?? identityId;
            }

            if (!rs.IsNull("closed_by"))
            {
                string closedById = rs.GetValue<string>("closed_by");
                closedByName = _actionProcessor.Process(new GetAssignmentClosedByIdentityAlias(closedById)) ?? closedById;
            }

            if (!rs.IsNull("closed_on"))
            {
                // Only the text before the first space is kept, which drops a time part that
                // follows the date after a space.
                closedOnStr = (rs["closed_on"]?.ToString() ?? string.Empty).Split(' ')[0];
            }

            yield return new WorkflowActivityAssignment(identityName, closedByName, closedOnStr, path, comments);
            rs.MoveNext();
        }
    }
}
