/*
 * Request taking an ItemTypeInfo, a property name and an item id, returning a sequence of strings.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Legacy;

public sealed record GetItemsWhereItemUsed( ItemTypeInfo ItemType, string PropName, string ItemId ) : IAction<IEnumerable<string>>;
