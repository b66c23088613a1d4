/*
 * Mediator action record naming one assignment by id; it returns no value.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Assignments;

public sealed record DisableAssignment(string AssignmentId) : IAction;
