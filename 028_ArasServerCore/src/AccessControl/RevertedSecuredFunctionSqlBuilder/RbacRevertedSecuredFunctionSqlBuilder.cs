/*
 * Builds a paged SQL query that pairs item ids of one item type with identity ids produced by the
 * base class's OUTER APPLY. The interface method resolves the table name for the item type and
 * delegates to the static builder. That builder numbers the rows by ID, optionally limits them to
 * a list of ids, and keeps the rows whose number falls within the page bounds.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.Server.Core.AccessControl.FetchPermissions;

namespace Aras.Server.Core.AccessControl.RevertedSecuredFunctionSqlBuilder;

internal class RbacRevertedSecuredFunctionSqlBuilder : BaseRevertedSecuredFunctionSqlBuilder, IRevertedSecuredFunctionSqlBuilder
{
    private readonly IDatabase _database;

    internal RbacRevertedSecuredFunctionSqlBuilder(IDatabase database)
    {
        _database = database;
    }

    private static SqlQuery GetQuery(
        string tableName,
        IEnumerable<string> idList,
        int pageBeginNumber,
        int pageEndNumber)
    {
        var rbacQueryParameters = new InnovatorDBCommandParameterCollection
        {
            { "@pageBeginNumber", InnovatorDataType.Integer, pageBeginNumber },
            { "@pageEndNumber", InnovatorDataType.Integer, pageEndNumber }
        };

        var innerWhereClause = string.Empty;
        // A null or empty id list adds no inner filter, so every row of the table is numbered.
        if (idList != null && idList.Count() > 0)
        {
            innerWhereClause = IdListSqlParameter.InWhereClause;
            // The ids are passed as one comma-separated string parameter; ids A and B become
            // "A,B", which the IdListSqlParameter where clause uses.
            rbacQueryParameters.Add(IdListSqlParameter.Name, InnovatorDataType.String, string.Join(",", idList));
        }

        // ROW_NUMBER starts at 1 and BETWEEN is inclusive, so bounds 1 and 100 give the first
        // hundred items by ID. Paging is done on the numbered items, not on the result rows. OUTER
        // APPLY keeps items with no matching identity, giving them a null IdentityId, and DISTINCT
        // removes repeated item-identity pairs.
        var executable =
            $@"SELECT DISTINCT ITEM.[ID] ID, HasAccess.[IdentityId] FROM(
					SELECT [ID], [OWNED_BY_ID], [MANAGED_BY_ID], [CREATED_BY_ID], [TEAM_ID], [PERMISSION_ID], RN = ROW_NUMBER() OVER (ORDER BY [ID])
					FROM innovator.{tableName} {innerWhereClause}
				) ITEM
				OUTER APPLY({GetOuterApply()}) HasAccess 
				WHERE ITEM.[RN] BETWEEN @pageBeginNumber AND @pageEndNumber ".ToString(CultureInfo.InvariantCulture);

        return new SqlQuery(executable, rbacQueryParameters);
    }

    SqlQuery IRevertedSecuredFunctionSqlBuilder.GetQuery(
        ItemTypeInfo typeInfo,
        IEnumerable<string> idList,
        int pageBeginNumber,
        int pageEndNumber)
    {
        return GetQuery(_database.InnDatabase.GetTableName(typeInfo), idList, pageBeginNumber, pageEndNumber);
    }
}
