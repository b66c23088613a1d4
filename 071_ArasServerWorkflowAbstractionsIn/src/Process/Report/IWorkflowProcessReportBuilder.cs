/*
 * Builds a workflow process report piece by piece. The append methods add the opening, the process
 * with its creator alias, the assignments header, each activity-assignment pair and the ending.
 * Build returns the text as a string.
 */
using Aras.Workflow;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public interface IWorkflowProcessReportBuilder
    {
        void AppendProcess(WorkflowProcess process, string creatorAlias);

        void AppendActivityAssignmentsHeader();

        void AppendActivityAssignment(WorkflowActivity activity, WorkflowActivityAssignment assignment);

        void AppendReportOpening();

        void AppendReportEnding();

        string Build();
    }
}
