/*
 * Bundles the inputs of a change-tracker lifecycle-reset action into a record with value equality;
 * as a plain IAction it returns no result.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Reseting.ChangeTrackerActions;

/// <summary>
/// Record equality compares the List by reference, not by its contents.
/// </summary>
internal sealed record CallChangeTrackerOnAfterResetLifecycle(
    ItemTypeInfo ItemType,
    List<string> Idlist,
    ResetDefaultLifecycleInfo ResetInfo,
    ResetDefaultLifecycleInfo.LifecycleResetType ResetType,
    Core.Abstractions.Internal.IActionState LifeCycleActionState) : IAction;
