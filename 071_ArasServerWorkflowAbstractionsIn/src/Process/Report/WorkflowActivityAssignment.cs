/*
 * Immutable report row for one activity assignment; every field, including ClosedOn and Vote,
 * stays a string, so nothing is parsed here.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class WorkflowActivityAssignment
    {
        public WorkflowActivityAssignment(string assignedTo, string closedBy, string closedOn, string vote, string comments)
        {
            this.AssignedTo = assignedTo;
            this.ClosedBy = closedBy;
            this.ClosedOn = closedOn;
            this.Vote = vote;
            this.Comments = comments;
        }

        public string AssignedTo {
            get; 
        }

        public string ClosedBy {
            get; 
        }

        /// <summary>
        /// Kept as text, so callers that compare or sort these dates must parse the value
        /// themselves.
        /// </summary>
        public string ClosedOn {
            get;
        }

        public string Vote {
            get; 
        }

        public string Comments {
            get; 
        }
    }
}
