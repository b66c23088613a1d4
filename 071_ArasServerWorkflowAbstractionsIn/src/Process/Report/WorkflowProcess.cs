/*
 * Immutable report view of a process with six string fields. CreatedById holds the id form that
 * GetProcessCreatorAlias takes, not a display alias. ActiveDate and ClosedDate stay unparsed text,
 * and any of the six may be null, since the constructor checks nothing.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report
{
    public sealed class WorkflowProcess
    {
        public WorkflowProcess(string createdById, string description, string name, string state, string activeDate, string closedDate)
        {
            this.CreatedById = createdById;
            this.Description = description;
            this.Name = name;
            this.State = state;
            this.ActiveDate = activeDate;
            this.ClosedDate = closedDate;
        }

        public string CreatedById {
            get; 
        }

        public string Description
        {
            get; 
        }

        public string Name
        {
            get;
        }

        public string State
        {
            get; 
        }

        public string ActiveDate
        {
            get; 
        }

        public string ClosedDate
        {
            get; 
        }
    }
}
