/*
 * Builds a paged SQL query that maps file ids to the items and item types holding them through
 * FILECONTAINERLOCATOR. It numbers files by id and keeps one page of that numbering.
 */
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class ItemTypeItemIdByFileIdSqlBuilder : IItemTypeItemIdByFileIdSqlBuilder
	{
		SqlQuery IItemTypeItemIdByFileIdSqlBuilder.GetQuery(IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber)
		{
			var parameters = new InnovatorDBCommandParameterCollection
			{
				{ "@pageBeginNumber", InnovatorDataType.Integer, pageBeginNumber }, 
				{ "@pageEndNumber", InnovatorDataType.Integer, pageEndNumber } 
			};

			var inWhereClause = string.Empty;
			// The filter clause and its comma-joined id parameter (e.g. "a,b,c") are added only
			// for a non-null, non-empty list; otherwise every FILE row is numbered.
			if (idList != null && idList.Count() > 0)
			{
				inWhereClause = IdListSqlParameter.InWhereClause;
				parameters.Add(IdListSqlParameter.Name, InnovatorDataType.String, string.Join(",", idList));
			}

			// ROW_NUMBER runs over files before the join, so BETWEEN pages by file, not by result
			// row. Pages 1 to 50 cover the first 50 file ids. A file with two locators yields two
			// rows sharing one RN, and a file with no locator yields none.
			var sqlPostprocessedString = $@"
				SELECT LOCATOR.[CONTAINER_ID] as ItemID, FL.[ID] as FileID, LOCATOR.[CONTAINER_TYPE_ID] as ItemTypeID, FL.[RN] as RN
				FROM
				(
					SELECT[ID], RN = ROW_NUMBER() OVER (ORDER BY [ID])	FROM innovator.[FILE] {inWhereClause}
				) FL
				INNER JOIN innovator.[FILECONTAINERLOCATOR] LOCATOR ON FL.[ID] = LOCATOR.[FILE_ID]  
				WHERE [RN] BETWEEN @pageBeginNumber AND @pageEndNumber";

			var sql = sqlPostprocessedString;

			return new SqlQuery(sql, parameters);
		}
	}
}
