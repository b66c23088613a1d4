/*
 * Request record handled through the mediator as an IAction. It carries an item type, a reset type
 * and the items to process, and it is answered with an ItemsResetDefaultLifeCycleInfo.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo;

public sealed record GetResetDefaultLifeCycleInfoForItems(ItemTypeInfo ItemTypeInfo,
	ResetDefaultLifecycleInfo.LifecycleResetType ResetType,
	Dictionary<Tuple<string, string>, HashSet<string>> ItemsToProcess)
	: IAction<ItemsResetDefaultLifeCycleInfo>;
