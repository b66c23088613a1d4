/*
 * Mediator request that carries an item type, a classification and the current state id, and is
 * answered with one ResetDefaultLifecycleInfo.
 */
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo.ResetTypes;

public sealed record GetResetLifecycleInfoToStartStateOfDefaultMap(ItemTypeInfo ItemTypeInfo, string Classification, string CurrentStateId) : IAction<ResetDefaultLifecycleInfo>;
