/*
 * Carries string-keyed reset infos for a change-tracker action whose IAction type parameter
 * declares an IActionState result.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Reseting.ChangeTrackerActions;

/// <summary>
/// Record equality compares the Dictionary by reference.
/// </summary>
internal sealed record CallChangeTrackerOnBeforeResetLifecycle(
    ItemTypeInfo ItemType,
    Dictionary<string, ResetDefaultLifecycleInfo> ResetInfoDictByItem,
    ResetDefaultLifecycleInfo.LifecycleResetType ResetType) : IAction<Core.Abstractions.Internal.IActionState>;
