/*
 * A request keyed by activity id whose result is a sequence of AssignmentInfo values, each holding
 * an id and an identity name.
 */
using System.Collections.Generic;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Identities;

public sealed record GetAssignmentsForSpecialIdentities(string ActivityId)
  : IAction<IEnumerable<AssignmentInfo>>;
