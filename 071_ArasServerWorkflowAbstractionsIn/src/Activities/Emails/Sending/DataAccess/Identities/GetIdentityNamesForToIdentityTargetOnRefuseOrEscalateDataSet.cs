/*
 * Immutable request holding one activity assignment id string, whose declared result is an
 * IInnovatorDataSet from the core abstractions.
 */
namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.DataAccess.Identities;

using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

public sealed record GetIdentityNamesForToIdentityTargetOnRefuseOrEscalateDataSet(
    string ActivityAssignmentId
) : IAction<IInnovatorDataSet>;
