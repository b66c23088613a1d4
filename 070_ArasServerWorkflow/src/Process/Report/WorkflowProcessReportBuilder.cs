/*
 * Builds the HTML for a workflow history report in one StringBuilder. Callers append the opening,
 * the process summary rows, the assignments header, one row per activity assignment and the
 * ending, and then call Build. Each method writes only a fragment, so the opening, header and
 * ending must come in that order for the tables to nest. Build returns the text so far without
 * adding anything, so it can be called more than once.
 */
using Aras.Server.Core;
using Aras.Server.Workflow.Abstractions.Internal.Process.Report;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Aras.Server.Workflow.Process.Report
{
    [ExcludeFromCodeCoverage]
    internal sealed class WorkflowProcessReportBuilder : IWorkflowProcessReportBuilder
    {
        private readonly StringBuilder _sHtml;

        public WorkflowProcessReportBuilder()
        {
            _sHtml = new StringBuilder();
        }

        public void AppendReportOpening()
        {
            _sHtml.Append("<html>");
            // The meta tag declares UTF-8 as the document encoding.
            _sHtml.Append("<head><meta http-equiv='Content-Type' content='text/html; charset=utf-8'/>\\n</head>");
            _sHtml.Append("<body><font style='font-family: Arial, Helvetica, sans-serif; font-size:12pt; font-style: normal; font-weight:bold'>Workflow History Report</font>");
            // The outer table and font opened here stay open until AppendReportEnding closes them.
            _sHtml.Append("<table cellspacing='4' cellpadding='4'><font style='font-family: Arial, Helvetica, sans-serif; font-size:6pt; font-style: normal; font-weight:nromal'>");
        }
        
        /// <summary>
        /// Writes two rows: name, description and state, then the creator alias and the start and
        /// completion dates. Every value goes through EscapeXml, so markup characters in stored
        /// text are escaped.
        /// </summary>
        public void AppendProcess(WorkflowProcess process, string creatorAlias)
        {
            _sHtml.Append("<tr>");
            _sHtml.Append("<td>");
            _sHtml.Append(process.Name.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td>");
            _sHtml.Append(process.Description.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td>Current Status is: ");
            _sHtml.Append(process.State.EscapeXml());
            _sHtml.Append("</td>");
            _sHtml.Append("</tr><tr>");

            _sHtml.Append("<td>Started By: ");
            _sHtml.Append(creatorAlias.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td>On: ");
            _sHtml.Append(process.ActiveDate.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td>Completed on:</td><td>");
            _sHtml.Append(process.ClosedDate.EscapeXml());
            _sHtml.Append("</td>");
            _sHtml.Append("</tr>");
        }

        public void AppendActivityAssignmentsHeader()
        {
            // Opens a nested full-width table inside a four-column cell of the outer table. Its
            // header has seven columns, and the table stays open for the assignment rows until
            // AppendReportEnding closes it.
            _sHtml.Append("<tr><td colspan='4'><br/><br/><table width='100%'>");
            _sHtml.Append("<th width='125' align='left'>  Activity </th>");
            _sHtml.Append("<th width='75'  align='center'>State    </th>");
            _sHtml.Append("<th width='100' align='center'>Assigned To</th>");
            _sHtml.Append("<th width='100' align='center'>Completed By</th>");
            _sHtml.Append("<th width='100' align='center'>How Voted</th>");
            _sHtml.Append("<th width='150' align='center'>When     </th>");
            _sHtml.Append("<th align='left'>Comments</th>");
        }

        /// <summary>
        /// Writes one seven-cell row in the header's column order: activity name, state, assigned
        /// to, closed by, vote, closed on and comments. The activity's name and state are written
        /// again on every call.
        /// </summary>
        public void AppendActivityAssignment(WorkflowActivity activity, WorkflowActivityAssignment assignment)
        {
            _sHtml.Append("<tr><font size='1'>");

            _sHtml.Append("<td align='left'>");
            _sHtml.Append(activity.Name.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td align='center'>");
            _sHtml.Append(activity.State.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td align='left'>");
            _sHtml.Append(assignment.AssignedTo.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td align='left'>");
            _sHtml.Append(assignment.ClosedBy.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td align='center'>");
            _sHtml.Append(assignment.Vote.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td align='center'>");
            _sHtml.Append(assignment.ClosedOn.EscapeXml());
            _sHtml.Append("</td>");

            _sHtml.Append("<td align='left'>");
            _sHtml.Append(assignment.Comments.EscapeXml());
            _sHtml.Append("</td>");
            _sHtml.Append("</font></tr>");
        }
        
        public void AppendReportEnding()
        {
            // First closes the nested assignments table and its cell and row, then the outer font,
            // table, body and html.
            _sHtml.Append("</table></td></tr>");
            _sHtml.Append("</font></table></body></html>");
        }
        /// <summary>
        /// Returns the current text without closing anything, so AppendReportEnding must be called
        /// first to get complete markup.
        /// </summary>
        public string Build()
        {
            return _sHtml.ToString();
        }
    }
}
