/*
 * Request keyed by a file id whose nullable result pairs a file keyed name with a list of
 * container strings.
 */
using System.Collections.Generic;
using Aras.Mediator;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Implementation.FileWhereUsed.DataAccess;

public sealed record GetItemsWhereFileUsed( string FileId ) : IAction<(string FileKeyedName, List<string> Containers)?>;
