using Aras.Mediator;
using Aras.Workflow;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
/// <summary>
/// Check if provided assignments are all completed.
/// </summary>
/// <param name="Activity">The <see cref="WorkflowProcessActivity"/> with details of activity.</param>
/// <param name="ActivityAssignments">The <see cref="IEnumerable{T}"/> where <c>T</c> is the <see cref="ActivityAssignment"/>.</param>
/// <returns><see langword="true"/> if assignments aren't exist or if number of completed assignments is equal to required number of assignments,
/// or assignment is completed; otherwise <see langword="false"/>.</returns>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="Activity"/> is <see langword="null"/>.</exception>
/// <exception cref="ArgumentNullException">Thrown when <paramref name="ActivityAssignments"/> is <see langword="null"/>.</exception>
/// <exception cref="InvalidOperationException">Thrown when argument contains non-Activity Assignment.</exception>
public sealed record CheckAssignmentsForCompletion(WorkflowProcessActivity Activity, IEnumerable<ActivityAssignment> ActivityAssignments) : IAction<(bool IsCompleted, bool IsUnanimous)>;
