/*
 * Looks up which item types declare a property whose data source is the given item type, yielding
 * each owner's name with that property's name, one row at a time.
 */
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.WhereUsed.Abstractions.Internal.Legacy;
using System.Collections.Generic;

namespace Aras.Server.WhereUsed.Legacy.DataAccess;

internal sealed class GetItemTypesWhereItemTypeUsedHandler : IActionHandler<GetItemTypesWhereItemTypeUsed, IEnumerable<(string Name, string Prop)>>
{
	private readonly IDatabase _database;

	public GetItemTypesWhereItemTypeUsedHandler(IDatabase database)
	{
		_database = database;
	}

	public IEnumerable<(string Name, string Prop)> Invoke(GetItemTypesWhereItemTypeUsed action)
	{
		var itemType = action.ItemType;
		var innDb = _database.InnDatabase;
		// The inner query renames SOURCE_ID and NAME so the outer join can match owners by
		// ITEMTYPE.ID; the owner whose id equals the fixed @search_center_it_id value is excluded.
		var sql = $"""
			SELECT [NAME], 
							[INSTANCE_DATA], 
							[NAME2] 
							FROM   {innDb.GetTableName("ITEMTYPE")}, 
							(SELECT [SOURCE_ID] AS [ID2], 
							[NAME]      AS [NAME2] 
							FROM   {innDb.GetTableName("PROPERTY")}
							WHERE  [DATA_SOURCE] = @id) AS [A1] 
							WHERE  ITEMTYPE.[ID] = [A1].[ID2] 
							AND    [A1].[ID2] <> @search_center_it_id 
			""";
		var sqlparams = new InnovatorDBCommandParameterCollection()
		{
			{"@id", InnovatorDataType.String, itemType.Id },
			{"@search_center_it_id", InnovatorDataType.String, "B5048D604A6A4D53B3FC6C3BF3D81157" }
		};
		var ds = innDb.ExecuteSelectCommand(sql, sqlparams);
		// As an iterator, nothing runs until enumeration starts, and each row is yielded before
		// MoveNext advances the reader.
		while (!ds.Eof)
		{
			var name = ds.GetValue<string>("name");
			var nameProp = ds.GetValue<string>("name2");
			yield return (name, nameProp);
			ds.MoveNext();
		}
	}
}
