using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation.Assignments.DataAccess;

/// <summary>The rows of an activity's assignments that are not disabled.</summary>
public sealed record GetNotDisabledActivityAssignmentsDataSet(string ActivityId) : IAction<IInnovatorDataSet>;
