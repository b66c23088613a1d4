/*
 * Same shape as the refuse-or-escalate request, one activity assignment id string and an
 * IInnovatorDataSet result, but a distinct type.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

public sealed record GetIdentityNamesIgnoringTargetDataSet(
    string ActivityAssignmentId
) : IAction<IInnovatorDataSet>;
