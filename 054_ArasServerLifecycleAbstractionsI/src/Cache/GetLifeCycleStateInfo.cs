using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Cache;

/// <summary>
/// Reads one lifecycle state by id; yields null for an unknown id.
/// </summary>
public sealed record GetLifeCycleStateInfo(string Id) : IAction<LifeCycleStateInfo>;
