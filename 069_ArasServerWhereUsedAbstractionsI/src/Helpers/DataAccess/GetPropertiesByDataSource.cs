/*
 * Declares an action that takes a list of type ids and returns PropByDataSourceInfo records
 * describing properties by data source.
 */
using Aras.Mediator;
using Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess.DTO;

namespace Aras.Server.WhereUsed.Abstractions.Internal.Helpers.DataAccess;

public sealed record GetPropertiesByDataSource(IList<string> AllTypeIds) : IAction<IEnumerable<PropByDataSourceInfo>>;
