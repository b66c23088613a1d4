using System;
using Aras.Server.Core.AccessControl;

namespace Aras.Server.Core
{
	/// <summary>
	/// Extended properties: names starting with "xp-", whose values live in a storage table beside
	/// the item's table, one row per item and item type with a column per property.
	/// </summary>
	public static class XProperties
	{
		public static bool IsXPropertyName(string propertyName)
		{
			return propertyName != null && propertyName.StartsWith("xp-", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The join that adds the storage table's columns to rows of instanceData, under alias, for
		/// the item type the itemTypeParamName parameter holds. Reading the values under access
		/// control needs the database's secured functions, which this server does not hold.
		/// </summary>
		internal static string GetXPropertyValuesJoinClause(string instanceData, string alias, string storageTable,
			SecuredFunctionParameters securedFunctionParameters, bool ignorePermissions, string itemTypeParamName, InnovatorDatabase database)
		{
			if (!ignorePermissions && securedFunctionParameters != null)
			{
				throw new NotSupportedException("Secured extended property values need the database's secured functions.");
			}

			string storage = database.QuoteName(alias);
			return "LEFT OUTER JOIN " + database.GetTableName(storageTable) + " AS " + storage
				+ " ON " + storage + ".[SOURCE_ID] = " + database.GetTableName(instanceData) + ".[ID]"
				+ " AND " + storage + ".[ITEMTYPE_ID] = " + itemTypeParamName;
		}
	}
}
