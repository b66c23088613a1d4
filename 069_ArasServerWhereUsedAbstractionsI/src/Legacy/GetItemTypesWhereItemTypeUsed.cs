/*
 * Request taking an ItemTypeInfo and returning a sequence of class id and class label pairs.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Legacy;

public sealed record GetItemTypesWhereItemTypeUsed( ItemTypeInfo ItemType ) : IAction<IEnumerable<(string ClassId, string ClassLabel)>>;
