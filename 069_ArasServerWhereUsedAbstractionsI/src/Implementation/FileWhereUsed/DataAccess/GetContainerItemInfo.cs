/*
 * Request taking a read-only collection of file container strings and returning a sequence of
 * tuples of index, id, class id, class label and item label.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.DataAccess
{
public sealed record GetContainerItemInfo( IReadOnlyCollection<string> FileContainers ) : IAction<IEnumerable<(string Index, string Id, string ClassId, string ClassLabel, string ItemLabel)>>;
}
