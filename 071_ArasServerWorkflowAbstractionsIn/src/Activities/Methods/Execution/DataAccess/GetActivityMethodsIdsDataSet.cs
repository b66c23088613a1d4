using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Methods.Execution.DataAccess;

/// <summary>
/// Gets a list of activity method IDs by activity ID and event name.
/// </summary>
/// <returns>Dataset containing method IDs</returns>
public sealed record GetActivityMethodsIdsDataSet(string ActivityId, string EventName) : IAction<IInnovatorDataSet>;
