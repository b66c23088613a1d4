/*
 * Mediator request that carries only the current state id and is answered with one
 * ResetDefaultLifecycleInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo.ResetTypes;

public sealed record GetResetLifecycleInfoToStartStateOfCurrentMap(string CurrentStateId) : IAction<ResetDefaultLifecycleInfo>;
