/*
 * Builds a WorkflowProcess report model from the process row. It dispatches a
 * GetWorkflowProcessDataSet action and returns null when the row is missing. Otherwise it copies
 * the text fields, using empty strings as defaults, and cuts each date down to its first
 * space-separated part.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report.DataAccess;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Workflow.Process.Report
{
    [ExcludeFromCodeCoverage]
    internal sealed class GetWorkflowProcessHandler : IActionHandler<GetWorkflowProcess, WorkflowProcess>
    {
        private readonly IActionProcessor _actionProcessor;

        public GetWorkflowProcessHandler(IActionProcessor actionProcessor)
        {
            _actionProcessor = actionProcessor;
        }

        public WorkflowProcess Invoke(GetWorkflowProcess action)
        {
            var workflowProcessDataSet = _actionProcessor.Process(new GetWorkflowProcessDataSet(action.ProcessId));

            if (workflowProcessDataSet.Eof)
            {
                return null;
            }

            // created_by_id has no default, so it stays null when the column is empty.
            string createdById = workflowProcessDataSet.GetValue<string>("created_by_id");
            string description = workflowProcessDataSet.GetValue<string>("description") ?? string.Empty;
            string name = workflowProcessDataSet.GetValue<string>("name") ?? string.Empty;
            string state = workflowProcessDataSet.GetValue<string>("state") ?? string.Empty;
            // A null date stays as a single space instead of becoming an empty string.
            string activeDate = " ";
            string closedDate = " ";

            if (!workflowProcessDataSet.IsNull("active_date"))
            {
                // Keeps only the text before the first space of the value's string form, which
                // drops the time part. The exact result depends on the format ToString produces
                // for the current culture.
                activeDate = (workflowProcessDataSet["active_date"]?.ToString() ?? string.Empty).Split(' ')[0];
            }

            if (!workflowProcessDataSet.IsNull("closed_date"))
            {
                closedDate = (workflowProcessDataSet["closed_date"]?.ToString() ?? string.Empty).Split(' ')[0];
            }

            return new WorkflowProcess(createdById, description, name, state, activeDate, closedDate);
        }
    }
}
