/*
 * A request keyed by activity id and typed to return a raw IInnovatorDataSet, while
 * GetAssignmentsForSpecialIdentities takes the same key but returns typed AssignmentInfo values.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities.DataAccess;

public sealed record GetAssignmentsForSpecialIdentitiesDataSet(string ActivityId)
  : IAction<IInnovatorDataSet>;
