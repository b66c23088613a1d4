/*
 * Result-less mediator action carrying an item type, a single reset type, and a string-keyed
 * dictionary of reset info.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ItemTypeEvents;

public sealed record CallItemTypeOnAfterResetLifecycle(
    ItemTypeInfo ItemTypeInfo,
    ResetDefaultLifecycleInfo.LifecycleResetType ResetType,
    Dictionary<string, ResetDefaultLifecycleInfo> ResetDefaultLifecycleInfoByItemId) : IAction;
