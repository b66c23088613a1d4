using System.Data.Common;

namespace Aras.Server.Core
{
	/// <summary>
	/// SQL access to one database: table names, quoting and command execution.
	/// </summary>
	public interface IInnovatorDatabase
	{
		/// <summary>The schema-qualified, quoted name of the table.</summary>
		string GetTableName(string tableName);

		string GetTableName(ItemTypeInfo itemType);

		/// <summary>The table of the relationship type's items.</summary>
		string GetTableName(RelationshipTypeInfo relationshipType);

		/// <summary>The name as a bracketed SQL identifier.</summary>
		string QuoteName(string name);

		DbCommand CreateCommand(string sql, InnovatorDBCommandParameterCollection parameters);

		InnovatorDataSet ExecuteSelectCommand(string sql);

		InnovatorDataSet ExecuteSelectCommand(string sql, InnovatorDBCommandParameterCollection parameters);

		/// <summary>Runs a statement; returns the number of rows it affected.</summary>
		int ExecuteSQL(string sql);

		int ExecuteSQL(string sql, InnovatorDBCommandParameterCollection parameters);

		/// <summary>The table hint that keeps a cache query to committed rows; empty when none is needed.</summary>
		string GetIsolationLevelSqlHintsForCacheQueries(bool withClause);
	}
}
