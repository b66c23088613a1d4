/*
 * Mediator request that carries an item type, the items to process, a reset type and a temporary
 * flag. Its answer is a dictionary mapping string keys to ResetDefaultLifecycleInfo values.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting;

public sealed record ResetLifecycleDefaultImplementation(ItemTypeInfo ItemType, Dictionary<Tuple<string, string>, HashSet<string>> ItemsToProcess, ResetDefaultLifecycleInfo.LifecycleResetType ResetType, bool TemporaryFlag)
	: IAction<Dictionary<string, ResetDefaultLifecycleInfo>>;
