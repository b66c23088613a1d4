/*
 * Defines an action that takes a root item type and item id, and whose result pairs a list of SQL
 * statements with one parameter collection.
 */
using System.Collections.Generic;
using Aras.Mediator;
using Aras.Server.Core;

namespace Aras.Server.WhereUsed.Implementation.CommonWhereUsed.DataAccess.Sqls
{
    internal sealed record GetSqlsToFindWhereUsed(ItemTypeInfo RootItemTypeInfo, string RootItemId) :
        IAction<(List<string> OutSqlStatements, InnovatorDBCommandParameterCollection CmdParams)>;
}
