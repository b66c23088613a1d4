/*
 * Immutable mediator action that carries only item type info and a command parameter collection;
 * its result is a sequence of strings.
 */
using Aras.Mediator;
using Aras.Server.Core;
using System.Collections.Generic;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
  internal sealed record GetSqlsToFindWhereUsedViaXProperty(
    ItemTypeInfo ItemTypeInfo,
    InnovatorDBCommandParameterCollection CmdParams)
    : IAction<IEnumerable<string>>;
}
