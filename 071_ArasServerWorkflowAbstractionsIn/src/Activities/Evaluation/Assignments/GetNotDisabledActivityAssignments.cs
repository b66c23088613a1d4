using Aras.Mediator;
using Aras.Workflow;
using System;
using System.Collections.Generic;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments;
/// <summary>
/// Get assignments that was active at the moment when user entered Completion feature.
/// </summary>
/// <param name="ActivityId">The activity's id.</param>
/// <returns><see cref="IEnumerable{T}"/> where <c>T</c> is the <see cref="ActivityAssignment"/>.</returns>
/// <exception cref="ArgumentException">Thrown when <paramref name="ActivityId"/> is <see cref="string.IsNullOrEmpty(string?)" />.</exception>
public sealed record GetNotDisabledActivityAssignments(string ActivityId) : IAction<IEnumerable<ActivityAssignment>>;
