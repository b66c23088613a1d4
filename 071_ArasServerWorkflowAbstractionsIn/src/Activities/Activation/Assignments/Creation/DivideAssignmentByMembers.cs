/*
 * Request naming an activity by id and one assignment info to divide, with no result.
 */
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments.Creation;

public sealed record DivideAssignmentByMembers(string ActivityId, CreateAssignmentInfo AssignmentToSplit) : IAction;
