using System.Globalization;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	/// <summary>
	/// The keyed name of an item: the values of its item type's keyed name properties (in their
	/// keyed name order) separated by spaces, an item property by the keyed name of the item it
	/// points at; the item's id when they are all empty.
	/// </summary>
	internal sealed class KeyedNameInternal : IKeyedName
	{
		private readonly IDatabase _database;
		private readonly ICacheProperties _cacheProperties;
		private readonly ICacheItemType _cacheItemType;

		public KeyedNameInternal(IDatabase database, ICacheProperties cacheProperties, ICacheItemType cacheItemType)
		{
			_database = database;
			_cacheProperties = cacheProperties;
			_cacheItemType = cacheItemType;
		}

		public bool IsRebuildKeyedNameRequired(ItemTypeInfo itemType) => KeyedProperties(itemType).Any();

		/// <summary>Writes the keyed names of the items with those ids.</summary>
		internal void UpdateKeyedNames(ItemTypeInfo itemType, IEnumerable<string> ids)
		{
			var db = _database.InnDatabase;
			var keyed = KeyedProperties(itemType).ToList();
			foreach (string id in ids)
			{
				var parameters = new InnovatorDBCommandParameterCollection { { "@id", InnovatorDataType.Id, id } };
				var parts = new List<string>();
				using (var rs = db.ExecuteSelectCommand("SELECT " + string.Join(",", keyed.Select(p => db.QuoteName(p.Name))) + " FROM " + db.GetTableName(itemType)
					+ " WHERE [ID]=@id", parameters))
				{
					foreach (PropertyInfo property in rs.Eof ? new List<PropertyInfo>() : keyed)
					{
						parts.Add(Convert.ToString(rs[property.Name, null], CultureInfo.InvariantCulture));
					}
				}

				for (int i = 0; i < parts.Count; i++)
				{
					if (keyed[i].DataType == InnovatorDataType.Item && !string.IsNullOrEmpty(parts[i])
						&& _cacheItemType.TryGetItemType(CriteriaType.Id, keyed[i].DataSource ?? string.Empty) is ItemTypeInfo target)
					{
						using var rs = db.ExecuteSelectCommand("SELECT [KEYED_NAME] FROM " + db.GetTableName(target) + " WHERE [ID]=@ref",
							new InnovatorDBCommandParameterCollection { { "@ref", InnovatorDataType.Id, parts[i] } });
						parts[i] = rs.Eof ? parts[i] : rs.GetValue<string>("KEYED_NAME");
					}
				}

				string keyedName = string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
				parameters.Add("@keyed_name", InnovatorDataType.String, keyedName.Length == 0 ? id : keyedName);
				db.ExecuteSQL("UPDATE " + db.GetTableName(itemType) + " SET [KEYED_NAME]=@keyed_name WHERE [ID]=@id", parameters);
			}
		}

		private IEnumerable<PropertyInfo> KeyedProperties(ItemTypeInfo itemType)
		{
			return itemType.GetProperties(_cacheProperties).Where(p => p.KeyedNameOrder != null && p.CanBeSelectedFromDatabase).OrderBy(p => p.KeyedNameOrder);
		}
	}
}
