/*
 * Request declared to return a string for a closed-by identity id; it is immutable and stores that
 * id unchecked.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report.Assignments
{
    public sealed class GetAssignmentClosedByIdentityAlias : IAction<string>
    {
        public GetAssignmentClosedByIdentityAlias(string closedById)
        {
            this.ClosedById = closedById;
        }

        public string ClosedById {
            get;
        }
    }
}
