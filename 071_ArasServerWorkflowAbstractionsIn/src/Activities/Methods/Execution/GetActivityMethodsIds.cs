using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Methods.Execution;

/// <summary>
/// Gets a list of activity method IDs by activity ID and event name.
/// </summary>
/// <param name="ActivityId">Activity ID.</param>
/// <param name="EventName">Event name.</param>
/// <returns>Sequence of method IDs</returns>
public sealed record GetActivityMethodsIds(string ActivityId, string EventName) : IAction<IEnumerable<string>>;
