/*
 * Result record holding reset lifecycle info keyed by item id and by lists of ids. List keys
 * compare by reference, so a lookup only succeeds with the same list instance.
 */
using System.Collections.Generic;
using Aras.Server.Core;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting.ResetInfo;

public record ItemsResetDefaultLifeCycleInfo(
	Dictionary<string, ResetDefaultLifecycleInfo> ResetDefaultLifecycleInfoByItemId,
	Dictionary<List<string>, ResetDefaultLifecycleInfo> ResetDefaultLifecycleInfoByListOfItemIds);
