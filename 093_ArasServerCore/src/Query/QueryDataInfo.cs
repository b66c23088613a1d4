using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Aras.Server.Core
{
	/// <summary>
	/// What a property's SQL builder writes into while it builds a select: the parameters, the joins
	/// and the joined tables, and the select this one is nested in.
	/// </summary>
	public interface IQueryDataInfo
	{
		ItemTypeInfo ItemType { get; }

		InnovatorDBCommandParameterCollection DbCommandParameters { get; }

		IList<string> JoinStatements { get; }

		IDictionary<string, FkTableInfo> FkTables { get; }

		/// <summary>The select this one is built inside of, whose tables its conditions may name.</summary>
		IQueryDataInfo ParentQueryDataInfo { get; set; }

		void AppendFkTable(string tableAlias, string tableName, ItemTypeInfo itemType);
	}

	/// <summary>
	/// The state of one SQL select over an item type: the columns it reads, the tables and joins it
	/// reads them from and the parameters its clauses add.
	/// </summary>
	public class QueryDataInfo : IQueryDataInfo
	{
		public QueryDataInfo(ItemTypeInfo itemType, IList<SelectedColumnInfo> selectedColumns)
		{
			ItemType = itemType;
			SelectedColumns = selectedColumns;
		}

		public ItemTypeInfo ItemType { get; }

		public IList<SelectedColumnInfo> SelectedColumns { get; }

		public InnovatorDBCommandParameterCollection DbCommandParameters { get; } = new InnovatorDBCommandParameterCollection();

		/// <summary>The FROM part of the select, and after a get is built, the select itself.</summary>
		public StringBuilder FromTables { get; } = new StringBuilder();

		/// <summary>The joins the select needs beside its own table, in the order they were added.</summary>
		public IList<string> JoinStatements { get; } = new List<string>();

		/// <summary>The tables joined for item properties, by alias.</summary>
		public IDictionary<string, FkTableInfo> FkTables { get; } = new Dictionary<string, FkTableInfo>();

		/// <summary>The joined tables' item types by alias, in the order they were joined.</summary>
		public IEnumerable<KeyValuePair<string, ItemTypeInfo>> ItemTypeByFkTableAlias =>
			FkTables.Select(t => new KeyValuePair<string, ItemTypeInfo>(t.Key, t.Value.ItemType));

		/// <summary>The columns of the select list, each as "expression AS [alias]".</summary>
		public IList<string> SelectStatements { get; } = new List<string>();

		/// <summary>The conditions of the WHERE clause, which all must hold.</summary>
		public IList<string> WhereConditions { get; } = new List<string>();

		/// <summary>The ORDER BY list, or null for none.</summary>
		public string OrderBy { get; set; }

		/// <summary>
		/// With a fetch or offset, the column whose values each get their own rows from them (the
		/// rows are numbered per value); empty to page the whole result.
		/// </summary>
		public string FetchPartitionProperty { get; set; }

		public IQueryDataInfo ParentQueryDataInfo { get; set; }

		/// <summary>How many NOT conditions enclose the clauses being built; inside one, a join is made a subquery.</summary>
		public int NotConditionsCount { get; set; }

		// The names of the parameters the secured function calls of the select take.
		public string DbParamNmCanGet => "@can_get";

		public string DbParamNmCanDiscover => "@can_discover";

		public string DbParamNmCurIdentityList => "@identity_list";

		public string DbParamNmCurIdentityListId => "@identity_list_id";

		public string DbParamNmCurUserId => "@cur_user_id";

		public string DbParamNmEnvironmentAttributes => "@env_attrs";

		/// <summary>The values the secured functions of a select take: the user, the user's identities, the access types; added once.</summary>
		public void AddSecuredFunctionParameters(Abstractions.Internal.ISecurityPermissions security, string userId)
		{
			if (DbCommandParameters[DbParamNmCurUserId] != null)
			{
				return;
			}

			DbCommandParameters.Add(DbParamNmCanGet, InnovatorDataType.String, "can_get")
				.Add(DbParamNmCanDiscover, InnovatorDataType.String, "can_discover")
				.Add(DbParamNmCurIdentityList, InnovatorDataType.Text, string.Join(",", security.CurrentUserIdentitiesList))
				.Add(DbParamNmCurIdentityListId, InnovatorDataType.Id, security.IdentityListId)
				.Add(DbParamNmCurUserId, InnovatorDataType.Id, userId)
				.Add(DbParamNmEnvironmentAttributes, InnovatorDataType.Text, null);
		}

		/// <summary>Registers a table the select joins under the alias, holding items of the type.</summary>
		public void AppendFkTable(string tableAlias, string tableName, ItemTypeInfo itemType)
		{
			FkTables[tableAlias] = new FkTableInfo(tableName, itemType);
		}
	}

	/// <summary>A table a select joins: its name and the item type of its rows.</summary>
	public class FkTableInfo
	{
		public FkTableInfo(string tableName, ItemTypeInfo itemType)
		{
			TableName = tableName;
			ItemType = itemType;
		}

		public string TableName { get; }

		public ItemTypeInfo ItemType { get; }
	}
}
