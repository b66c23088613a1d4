/*
 * Mediator action record pairing an assignment id with comment text; it has no result.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed record UpdateAssignmentComments(string AssignmentId, string Comments) : IAction;
