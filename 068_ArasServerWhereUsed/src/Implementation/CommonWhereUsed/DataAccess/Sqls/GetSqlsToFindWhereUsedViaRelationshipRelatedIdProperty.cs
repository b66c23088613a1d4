/*
 * Immutable mediator action that carries item type info, query data and a command parameter
 * collection; its result is a sequence of strings.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
  internal sealed record GetSqlsToFindWhereUsedViaRelationshipRelatedIdProperty(
    ItemTypeInfo ItemTypeInfo,
    QueryDataInfo QueryDataInfo,
    InnovatorDBCommandParameterCollection CmdParams)
    : IAction<IEnumerable<string>>;
}
