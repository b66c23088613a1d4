/*
 * Mediator request taking one id and answered with a LifeCycleMapInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Common;

public sealed record GetLcMapById(string Id) : IAction<LifeCycleMapInfo>;
