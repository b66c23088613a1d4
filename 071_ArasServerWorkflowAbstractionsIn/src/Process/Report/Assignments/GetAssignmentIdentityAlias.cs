/*
 * Request returning a string for the given identity id; it has the same immutable one-field shape
 * as the closed-by lookup.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Report.Assignments
{
    public sealed class GetAssignmentIdentityAlias : IAction<string>
    {
        public GetAssignmentIdentityAlias(string identityId)
        {
            this.IdentityId = identityId;
        }

        public string IdentityId {
            get;
        }
    }
}
