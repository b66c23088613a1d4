/*
 * Mediator request for an IInnovatorDataSet of identity names, keyed only by the alternate
 * identity string.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities
{
    public sealed record GetIdentityNamesForAlternateTargetDataSet(string AlternateIdentity) : IAction<IInnovatorDataSet>;
}
