/*
 * Mediator request carrying a workflow process, one of its activities and the assignment infos to
 * create, with no result type.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Activation.Assignments;

public sealed record CreateAssignments(
    WorkflowProcess WorkflowProcess,
    WorkflowProcessActivity Activity,
    IEnumerable<CreateAssignmentInfo> AssignmentsToCreate) : IAction;
