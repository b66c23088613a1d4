/*
 * Request keyed by an activity id that yields the CreateAssignmentInfo items, the same type
 * CreateAssignments carries.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;

public sealed record GetAssignmentsToCreate(string ActivityId) : IAction<IEnumerable<CreateAssignmentInfo>>;
