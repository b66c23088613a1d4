/*
 * Builds a paged SQL query that maps FR_REPRESENTATION ids to the items and item types holding
 * each representation's source file. It matches the file-id builder but joins locators on
 * SOURCE_ID.
 */
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Server.Core.AccessControl.FetchPermissions
{
	internal class ItemTypeItemIdByFileRepresentationIdSqlBuilder : IItemTypeItemIdByFileRepresentationIdSqlBuilder
	{
		/// <summary>
		/// Locators whose container type id equals this value are left out of the join. The value
		/// is written into the SQL text as a literal, not passed as a parameter.
		/// </summary>
		private const string FrRepresentationFileItemTypeId = "21121ADEF2C64B2AB86C94371122DEFD";

		SqlQuery IItemTypeItemIdByFileRepresentationIdSqlBuilder.GetSqlQuery(IEnumerable<string> idList, int pageBeginNumber, int pageEndNumber)
		{
			var parameters = new InnovatorDBCommandParameterCollection
			{
				{ "@pageBeginNumber", InnovatorDataType.Integer, pageBeginNumber },
				{ "@pageEndNumber", InnovatorDataType.Integer, pageEndNumber }
			};

			var inWhereClause = string.Empty;
			// Only a non-empty list adds the filter clause and the comma-joined id parameter; a
			// null or empty list numbers every representation.
			if (idList != null && idList.Count() > 0)
			{
				inWhereClause = IdListSqlParameter.InWhereClause;
				parameters.Add(IdListSqlParameter.Name, InnovatorDataType.String, string.Join(",", idList));
			}

			// Rows are numbered per representation before the join, so the page bounds count
			// representations, not joined rows.
			SqlQuery toReturn = new SqlQuery($@"
				SELECT LOCATOR.[CONTAINER_ID] as ItemID, REPRESENTATION.[ID] as RepresentationID, LOCATOR.[CONTAINER_TYPE_ID] as ItemTypeID, REPRESENTATION.[RN] as RN
				FROM
				(
					SELECT [ID], [SOURCE_ID], RN = ROW_NUMBER() OVER (ORDER BY [ID]) FROM innovator.[FR_REPRESENTATION] {inWhereClause}
				) REPRESENTATION
				INNER JOIN innovator.[FILECONTAINERLOCATOR] LOCATOR ON REPRESENTATION.[SOURCE_ID] = LOCATOR.[FILE_ID] AND LOCATOR.[CONTAINER_TYPE_ID] <> '{FrRepresentationFileItemTypeId}'
				WHERE [RN] BETWEEN @pageBeginNumber AND @pageEndNumber", parameters);

			return toReturn;
		}
	}
}
