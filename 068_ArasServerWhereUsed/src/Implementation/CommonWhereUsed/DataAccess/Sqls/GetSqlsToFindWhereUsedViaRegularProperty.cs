/*
 * Defines an action that takes an item type and a caller-supplied parameter collection, and yields
 * a sequence of SQL statement strings.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
    internal sealed record GetSqlsToFindWhereUsedViaRegularProperty(ItemTypeInfo ItemTypeInfo,
        InnovatorDBCommandParameterCollection CmdParams) : IAction<IEnumerable<string>>;
}
