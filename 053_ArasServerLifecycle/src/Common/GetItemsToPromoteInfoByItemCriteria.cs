/*
 * Defines a mediator request that pairs an item type with criteria and yields promote info keyed
 * by string.
 */
using System.Collections.Generic;

using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions;
using Aras.Server.Lifecycle.Abstractions;
using Aras.Server.Lifecycle.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Common;
/// <summary>
/// As a positional record, requests with equal type and criteria compare equal by value.
/// </summary>
internal sealed record GetItemsToPromoteInfoByItemCriteria(ItemTypeInfo ItemType, ItemCriteria Criteria) : IAction<Dictionary<string, PromoteItemInfo>>;
