/*
 * Request keyed by a file id returning that id, a keyed name, and item tuples shaped like
 * GetContainerItemInfo's result.
 */
using System;
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed;

public sealed record GetWhereUsed( string FileId ) : IAction<(string FileId, string FileKeyedName, IEnumerable<(string Index, string Id, string ClassId, string ClassLabel, string ItemLabel)> ContainerItems)>;
