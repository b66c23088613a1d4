using System.Xml;
using Aras.Server.Core.Abstractions.Internal;
using Aras.Server.Core.AccessControl;

namespace Aras.Server.Core
{
	internal sealed partial class ItemActionsInternal
	{
		/// <summary>The system properties of every item type's table, as the shipped tables have them (a data source by its item type's name; self is the item type).</summary>
		private static readonly (string Name, string DataType, string DataSource, string Length)[] SystemColumns =
		{
			("id", "string", null, "32"), ("classification", "string", null, "512"), ("keyed_name", "string", null, "128"), ("created_on", "date", null, null),
			("created_by_id", "item", "User", "32"), ("owned_by_id", "item", "Identity", "32"), ("managed_by_id", "item", "Identity", "32"), ("modified_on", "date", null, null),
			("modified_by_id", "item", "User", "32"), ("current_state", "item", "Life Cycle State", "32"), ("state", "string", null, "32"), ("locked_by_id", "item", "User", "32"),
			("is_current", "boolean", null, "1"), ("major_rev", "string", null, "8"), ("minor_rev", "string", null, "8"), ("is_released", "boolean", null, "1"),
			("not_lockable", "boolean", null, "1"), ("css", "text", null, null), ("generation", "integer", null, null), ("new_version", "boolean", null, "1"),
			("config_id", "item", "self", "32"), ("permission_id", "item", "Permission", "32"), ("team_id", "item", "Team", "32"), ("release_date", "date", null, null),
			("effective_date", "date", null, null), ("superseded_date", "date", null, null), ("itemtype", "item", "ItemType", "32"),
		};

		/// <summary>The shipped List Relationship Behavior, of a relationship's behavior.</summary>
		private const string RelationshipBehaviorList = "9B1E0C52D4A84F6B8E2C7A31F05D6E40";

		/// <summary>An ItemType added without instance_data, as a table (or of no implementation type), gets the table named after it.</summary>
		private bool TakesNewTable(ItemTypeInfo itemType, IDictionary<string, object> values)
		{
			if (itemType.Name != "ItemType" || values["instance_data"] != null || (values["implementation_type"] as string ?? "table") != "table")
			{
				return false;
			}

			values["instance_data"] = Db.GenerateTableName((string)values["name"]);
			values["implementation_type"] = "table";
			return true;
		}

		/// <summary>The table of the item type just added, with the system properties, each added as its Property (which adds its column).</summary>
		private void CreateTable(string itemTypeId, string table)
		{
			Db.ExecuteSQL("CREATE TABLE " + Db.GetTableName(table) + " ([ID] CHAR(32) NOT NULL PRIMARY KEY)");
			foreach (var column in SystemColumns)
			{
				AddProperty(itemTypeId, column.Name, column.DataType, column.DataSource == "self" ? itemTypeId : column.DataSource == null ? null : _cacheItemType.GetItemTypeId(column.DataSource), column.Length);
			}
		}

		/// <summary>
		/// A relationship type's item type holds its source_id and related_id (pointing at its ends, related_id also when it relates
		/// nothing, as 053's promotion reads it of every relationship), sort_order and behavior (of the list Relationship Behavior).
		/// </summary>
		private void AddRelationshipProperties(IDictionary<string, object> values)
		{
			string itemTypeId = (string)values["relationship_id"];
			if (itemTypeId == null)
			{
				return;
			}

			AddProperty(itemTypeId, "source_id", "item", (string)values["source_id"], "32");
			AddProperty(itemTypeId, "related_id", "item", (string)values["related_id"], "32");
			AddProperty(itemTypeId, "sort_order", "integer", null, null);
			AddProperty(itemTypeId, "behavior", "list", RelationshipBehaviorList, "64");
			_cache.ClearCachedItem("ItemType", new[] { itemTypeId });
			RegenerateSecuredFunction(itemTypeId);
		}

		/// <summary>Adds the Property to the item type unless it has one of that name.</summary>
		private void AddProperty(string itemTypeId, string name, string dataType, string dataSource, string length)
		{
			using (var rs = Db.ExecuteSelectCommand("SELECT [ID] FROM [innovator].[PROPERTY] WHERE [SOURCE_ID]=@source_id AND [NAME]=@name",
				new InnovatorDBCommandParameterCollection { { "@source_id", InnovatorDataType.Id, itemTypeId }, { "@name", InnovatorDataType.String, name } }))
			{
				if (!rs.Eof)
				{
					return;
				}
			}

			var property = BaseXml.CreateNewXMLDocument("<Item type='Property' action='add'/>").DocumentElement;
			foreach (var (key, value) in new[] { ("source_id", itemTypeId), ("name", name), ("data_type", dataType), ("data_source", dataSource), ("stored_length", length) })
			{
				property.SetItemProperty(key, value);
			}

			Add(property, new AddItemInternal.AddItemImplementationAdditionalInfo());
		}

		/// <summary>The column of a Property added to an item type whose table lacks it; the table's secured function is refreshed for it.</summary>
		private void AddColumn(IDictionary<string, object> values)
		{
			var dataType = DataTypesConverter.StringToInnDataTypes(values["data_type"] as string);
			var parameters = new InnovatorDBCommandParameterCollection { { "@source_id", InnovatorDataType.Id, values["source_id"] }, { "@name", InnovatorDataType.String, values["name"] } };
			string table;
			using (var rs = Db.ExecuteSelectCommand("SELECT it.[INSTANCE_DATA] FROM [innovator].[ITEMTYPE] it JOIN [INFORMATION_SCHEMA].[TABLES] t ON t.[TABLE_SCHEMA]='innovator' AND t.[TABLE_NAME]=it.[INSTANCE_DATA]"
				+ " WHERE it.[ID]=@source_id AND NOT EXISTS (SELECT 1 FROM [INFORMATION_SCHEMA].[COLUMNS] c WHERE c.[TABLE_SCHEMA]='innovator' AND c.[TABLE_NAME]=it.[INSTANCE_DATA] AND c.[COLUMN_NAME]=@name)", parameters))
			{
				table = rs.Eof || dataType is InnovatorDataType.Foreign or InnovatorDataType.Federated ? null : rs.GetValue<string>("INSTANCE_DATA");
			}

			if (table != null)
			{
				Db.ExecuteSQL("ALTER TABLE " + Db.GetTableName(table) + " ADD " + Db.QuoteName((string)values["name"]) + " " + Db.GetSQLType(dataType));
				if (Db.SecuredFunctionExists(table))
				{
					Db.ExecuteSQL("EXEC sp_refreshsqlmodule @name", new InnovatorDBCommandParameterCollection { { "@name", InnovatorDataType.String, "[secured]." + Db.QuoteName(table) } });
				}
			}
		}

		/// <summary>
		/// The instance data of a polymorphic item type: the view of its sources' (Morphae) rows over its
		/// properties, NULL where a source's table lacks one; made anew, with its secured function, when
		/// its Morphae change. A source without a table adds no rows; with none the view has none.
		/// </summary>
		private void CreatePolymorphicView(string itemTypeId)
		{
			var parameters = new InnovatorDBCommandParameterCollection
			{
				{ "@id", InnovatorDataType.Id, itemTypeId }, { "@implementation_type", InnovatorDataType.String, "polymorphic" }, { "@schema", InnovatorDataType.String, "innovator" },
			};
			string view;
			using (var rs = Db.ExecuteSelectCommand("SELECT [INSTANCE_DATA] FROM [innovator].[ITEMTYPE] WHERE [ID]=@id AND [IMPLEMENTATION_TYPE]=@implementation_type", parameters))
			{
				view = rs.Eof ? null : rs.GetValue<string>("INSTANCE_DATA");
			}

			if (string.IsNullOrEmpty(view))
			{
				return;
			}

			var properties = new List<string>();
			using (var rs = Db.ExecuteSelectCommand("SELECT [NAME], [DATA_TYPE] FROM [innovator].[PROPERTY] WHERE [SOURCE_ID]=@id ORDER BY [NAME]", parameters))
			{
				for (; !rs.Eof; rs.MoveNext())
				{
					if (DataTypesConverter.StringToInnDataTypes(rs.GetValue<string>("DATA_TYPE")) is not (InnovatorDataType.Foreign or InnovatorDataType.Federated))
					{
						properties.Add(rs.GetValue<string>("NAME"));
					}
				}
			}

			var sources = new List<(string Table, HashSet<string> Columns)>();
			using (var rs = Db.ExecuteSelectCommand("SELECT it.[INSTANCE_DATA], c.[COLUMN_NAME] FROM [innovator].[MORPHAE] m JOIN [innovator].[ITEMTYPE] it ON it.[ID]=m.[RELATED_ID]"
				+ " JOIN [INFORMATION_SCHEMA].[COLUMNS] c ON c.[TABLE_SCHEMA]=@schema AND c.[TABLE_NAME]=it.[INSTANCE_DATA] WHERE m.[SOURCE_ID]=@id ORDER BY it.[INSTANCE_DATA]", parameters))
			{
				for (; !rs.Eof; rs.MoveNext())
				{
					string table = rs.GetValue<string>("INSTANCE_DATA");
					if (sources.Count == 0 || !string.Equals(sources[^1].Table, table, StringComparison.OrdinalIgnoreCase))
					{
						sources.Add((table, new HashSet<string>(StringComparer.OrdinalIgnoreCase)));
					}

					sources[^1].Columns.Add(rs.GetValue<string>("COLUMN_NAME"));
				}
			}

			string Branch(HashSet<string> columns) => "SELECT " + string.Join(", ", properties.Select(p => (columns.Contains(p) ? Db.QuoteName(p) : "NULL") + " AS " + Db.QuoteName(p)));
			string select = sources.Count == 0 ? Branch(new HashSet<string>()) + " WHERE 1=0"
				: string.Join(" UNION ALL ", sources.Select(source => Branch(source.Columns) + " FROM " + Db.GetTableName(source.Table)));
			Db.ExecuteSQL("CREATE OR ALTER VIEW " + Db.GetTableName(view) + " AS " + select);
			RegenerateSecuredFunction(itemTypeId);
		}

		/// <summary>Makes (or remakes) the secured function of the item type through which its rows are read.</summary>
		private void RegenerateSecuredFunction(string itemTypeId)
		{
			_permissions.ItemTypePermissionController.RegenerateSecuredFunction(itemTypeId, RegenerationStrategy.OnlySelf, RegenerationMode.Optimized);
		}
	}
}
