/*
 * Reads pairs of origin and source items, joined where the origin row's SOURCE_ID equals the
 * source row's ID, and groups the source ids under each origin id. Ask builds the SQL from the
 * table names of the two types and adds an id filter only when origin ids are given. It then
 * numbers the rows with ROW_NUMBER so that only one page comes back. ExecuteQuery binds the page
 * bounds and the same optional @itemIds list, then builds the result map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aras.Server.Core.DBClasses;

namespace Aras.Server.Core.AccessControl.FetchPermissions.SrcAccess;

internal class ItemsSourceTypeQuery: IQuery<ItemsSourceTypeQueryContext, IReadOnlyDictionary<string, ISet<string>>>
{
	private readonly IDatabase _database;

	public ItemsSourceTypeQuery(IDatabase database)
	{
		_database = database;
	}

	public IReadOnlyDictionary<string, ISet<string>> Ask(ItemsSourceTypeQueryContext queryContext)
	{
		var sql = new StringBuilder();
		sql. AppendWindowsLine( $$"""
			SELECT  *
			FROM( SELECT sourceItem.id sourceItemId, originItem.id originItemId, RN = ROW_NUMBER() OVER (ORDER BY originItem.id)
			FROM innovator.{{_database.InnDatabase.GetTableName(queryContext.SourceType)}} sourceItem
			INNER JOIN innovator.{{_database.InnDatabase.GetTableName(queryContext.OriginType)}}  originItem ON  originItem.SOURCE_ID = sourceItem.ID
		""");

		// With an empty list no WHERE is added, so every joined row is numbered and paged.
		if (queryContext.OriginIdList.Any())
		{
			sql.AppendWindowsLine("WHERE originItem.[ID] IN (SELECT id FROM GenerateTableOfIDs(@itemIds))");
		}

		// Rows are numbered in origin id order and the bounds are inclusive, so bounds 1 and 100
		// return the first hundred rows in that order.
		sql.AppendWindowsLine(") AS RowConstrainedResult\r\nWHERE  [RN] BETWEEN @pageBeginNumber AND @pageEndNumber");

		return ExecuteQuery(sql.ToString(), queryContext.OriginIdList, queryContext.PageBeginNumber, queryContext.PageEndNumber); ;
	}

	private Dictionary<string, ISet<string>> ExecuteQuery(string sql, IEnumerable<string> originIdList, int? pageBeginNumber, int? pageEndNumber)
	{
		var results = new Dictionary<string, ISet<string>>();
		var parameters = new InnovatorDBCommandParameterCollection
		{
			{ "@pageBeginNumber", InnovatorDataType.Integer, pageBeginNumber },
			{ "@pageEndNumber", InnovatorDataType.Integer, pageEndNumber }
		};

		// This matches the check in Ask, because @itemIds is bound only when the SQL refers to it.
		if (originIdList.Any())
		{
			parameters.Add(new InnovatorDBCommandParameter("@itemIds", InnovatorDataType.String, string.Join(",", originIdList)));
		}

		var sources = _database.InnDatabase.ExecuteSelectCommand(sql, parameters).Enumerate();

		foreach (var source in sources)
		{
			var originItemId = source.GetValue<string>("originItemId");
			var sourceItemId = source.GetValue<string>("sourceItemId");

			// A repeated origin id reuses its set, so duplicate source ids collapse: rows (A,S1),
			// (A,S2), (A,S1) give A -> {S1,S2}.
			if (!results.TryGetValue(originItemId, out var owners))
			{
				owners = new HashSet<string>();
				results.Add(originItemId, owners);
			}
			owners.Add(sourceItemId);
		}

		return results;
	}
}
