/*
 * Finds the ids of rows in an item type's instance table where a given property column holds the
 * given item id, yielding them lazily as the reader advances.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Legacy;
using System.Collections.Generic;

namespace Aras.Server.WhereUsed.Legacy.DataAccess;

internal sealed class GetItemsWhereItemUsedHandler : IActionHandler<GetItemsWhereItemUsed, IEnumerable<string>>
{
	private readonly IDatabase _database;

	public GetItemsWhereItemUsedHandler(IDatabase database)
	{
		_database = database;
	}

	public IEnumerable<string> Invoke(GetItemsWhereItemUsed action)
	{
		var itemType = action.ItemType;
		var propName = action.PropName;
		var itemId = action.ItemId;
		var innDb = _database.InnDatabase;
		// The table comes from the item type's InstanceData and the column name is quoted, while
		// the id is passed as a parameter.
		var table = innDb.GetTableName(itemType.InstanceData);
		var sql = $"""
			SELECT [ID] 
							FROM   {table}
							WHERE  {innDb.QuoteName(propName)} = @id
			""";
		var sqlparams = new InnovatorDBCommandParameterCollection()
		{
			{"@id", InnovatorDataType.String, itemId }
		};
		var ds = innDb.ExecuteSelectCommand(sql, sqlparams);
		while (!ds.Eof)
		{
			var objId = ds.GetValue<string>(0);
			yield return objId;
			ds.MoveNext();
		}
	}
}
