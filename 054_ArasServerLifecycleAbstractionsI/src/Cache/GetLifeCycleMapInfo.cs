/*
 * Mediator request carrying one id, answered with a LifeCycleMapInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Cache;

public sealed record GetLifeCycleMapInfo(string Id) : IAction<LifeCycleMapInfo>;
