using Aras.Mediator;
using Aras.Workflow;
using System;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
/// <summary>
/// Votes for the outgoing paths and complete activity.
/// </summary>
/// <param name="Activity">The <see cref="WorkflowProcessActivity"/> with details of activity.</param>
/// <param name="ActivityAssignments">The <see cref="IEnumerable{T}"/> where <c>T</c> is the <see cref="ActivityAssignment"/>.</param>
/// <param name="ActivityAssignment">The <see cref="ActivityAssignment"/> to process or <see langword="null"/> if assignment does not exist.</param>
/// <param name="WorkflowValidator">The <see cref="WorkflowProcessValidation"/> to validate <paramref name="Activity" /> and closing operation itself.</param>
/// <param name="OutgoingPaths">The <see cref="IEnumerable{T}" /> where <c>T</c> is the <see cref="WorkflowProcessPath" />.</param>
/// <returns><see cref="bool" /> indicating success of operation.</returns>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="Activity"/> is <see langword="null"/>.</exception>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="ActivityAssignments"/> is <see langword="null"/>.</exception>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="WorkflowValidator"/> is <see langword="null"/>.</exception>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="OutgoingPaths" /> is <see langword="null" />.</exception>
/// <exception cref="ArgumentException">Thrown when <paramref name="OutgoingPaths" /> collection contains item with unexpected ID.</exception>
/// <exception cref="ArgumentException">Thrown when <paramref name="OutgoingPaths" /> collection contains item with unexpected <see cref="WorkflowProcessPath.SourceId" />.</exception>
public sealed record TryCalculateVotedPathsAndComplete(WorkflowProcessActivity Activity, IEnumerable<ActivityAssignment> ActivityAssignments, ActivityAssignment ActivityAssignment, WorkflowProcessValidation WorkflowValidator, IEnumerable<WorkflowProcessPath> OutgoingPaths) : IAction<bool>;
