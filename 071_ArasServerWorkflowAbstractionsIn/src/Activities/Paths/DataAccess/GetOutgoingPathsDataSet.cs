using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Paths.DataAccess;

/// <summary>
/// Gets GetOutgoingPathsDataSet from innovator.
/// </summary>
/// <param name="ActivityId">Activity Id.</param>
public sealed record GetOutgoingPathsDataSet(string ActivityId) : IAction<IInnovatorDataSet>;
