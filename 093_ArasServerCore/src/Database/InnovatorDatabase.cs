using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace Aras.Server.Core
{
	/// <summary>
	/// One connection to a database in the innovator schema, with at most one open transaction.
	/// A provider supplies the connection; commands open it when it is not open yet.
	/// </summary>
	public abstract class InnovatorDatabase : IInnovatorDatabase, IDisposable
	{
		private const string Schema = "innovator";

		private DbConnection _connection;
		private DbTransaction _transaction;

		protected InnovatorDatabase(ApplicationIntent applicationIntent)
		{
			ApplicationIntent = applicationIntent;
		}

		public ApplicationIntent ApplicationIntent { get; }

		/// <summary>Used by the next BeginTransaction; Unspecified keeps the connection's default.</summary>
		public IsolationLevel IsolationLevel { get; set; } = IsolationLevel.Unspecified;

		/// <summary>Seconds a command may run.</summary>
		public int CommandTimeout { get; set; } = 30;

		public DbConnection CurrentConnection => _connection ??= CreateConnection();

		public DbTransaction CurrentTransaction => _transaction;

		public ConnectionState ConnectionState => _connection?.State ?? ConnectionState.Closed;

		public bool HasActiveTransaction => _transaction != null;

		protected abstract DbConnection CreateConnection();

		public void OpenConnection()
		{
			if (CurrentConnection.State != ConnectionState.Open)
				CurrentConnection.Open();
		}

		/// <summary>An open transaction is rolled back by the server when its connection closes.</summary>
		public void CloseConnection()
		{
			_transaction?.Dispose();
			_transaction = null;
			_connection?.Close();
		}

		public void BeginTransaction()
		{
			OpenConnection();
			_transaction = IsolationLevel == IsolationLevel.Unspecified
				? CurrentConnection.BeginTransaction()
				: CurrentConnection.BeginTransaction(IsolationLevel);
		}

		public void CommitTransaction() => EndTransaction(true);

		public void RollbackTransaction() => EndTransaction(false);

		/// <summary>Without a transaction there is nothing to end: each command was committed as it ran.</summary>
		private void EndTransaction(bool commit)
		{
			if (_transaction == null)
				return;
			try
			{
				if (commit)
					_transaction.Commit();
				else
					_transaction.Rollback();
			}
			finally
			{
				_transaction.Dispose();
				_transaction = null;
			}
		}

		#region SQL text

		/// <summary>For example, "Part BOM" becomes "PART_BOM".</summary>
		public string GenerateTableName(string itemTypeName)
		{
			return itemTypeName.Replace(" ", "_").ToUpper(CultureInfo.InvariantCulture);
		}

		public string GetTableName(string tableName)
		{
			return QuoteName(Schema) + "." + QuoteName(GenerateTableName(tableName));
		}

		public string GetTableName(ItemTypeInfo itemType)
		{
			return GetTableName(itemType.InstanceData);
		}

		public string GetTableName(RelationshipTypeInfo relationshipType)
		{
			return GetTableName(relationshipType.InstanceData);
		}

		/// <summary>A closing bracket is doubled, so a]b becomes [a]]b].</summary>
		public string QuoteName(string name)
		{
			return "[" + name.Replace("]", "]]") + "]";
		}

		/// <summary>The value for use between single quotes: each quote is doubled.</summary>
		public string QuoteValue(string value)
		{
			return value?.Replace("'", "''");
		}

		/// <summary>
		/// "@" + prefix + "_" + name, with the first number from 0 up that no parameter in parameters
		/// has yet; for example @A_source_type0.
		/// </summary>
		public string GetUniqueParameterName(string prefix, string name, InnovatorDBCommandParameterCollection parameters)
		{
			string baseName = "@" + prefix + "_" + name;
			int i = 0;
			while (parameters[baseName + i.ToString(CultureInfo.InvariantCulture)] != null)
				i++;
			return baseName + i.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// True when idList is a comma-separated list of standard ids (32 hexadecimal characters);
		/// then idList is trimmed of blanks and formatted is a subquery that splits the parameter
		/// named paramName, which the caller sends with idList as its value.
		/// </summary>
		public bool IsIdListStandard(ref string idList, string paramName, ref string formatted)
		{
			var ids = (idList ?? string.Empty).Split(',');
			for (int i = 0; i < ids.Length; i++)
			{
				ids[i] = ids[i].Trim();
				if (ids[i].Length != 32 || !System.Linq.Enumerable.All(ids[i], Uri.IsHexDigit))
					return false;
			}

			idList = string.Join(",", ids);
			formatted = "SELECT value FROM STRING_SPLIT(" + paramName + ", ',')";
			return true;
		}

		/// <summary>What a SELECT without a table needs after its columns: nothing in T-SQL.</summary>
		public string sqlSelectFromNothing()
		{
			return string.Empty;
		}

		/// <summary>The column type values of the data type are stored in.</summary>
		public string GetSQLType(InnovatorDataType dataType)
		{
			switch (dataType)
			{
				case InnovatorDataType.Integer: return "INT";
				case InnovatorDataType.Float: return "FLOAT";
				case InnovatorDataType.Decimal: return "DECIMAL(38, 18)";
				case InnovatorDataType.Date: return "DATETIME";
				case InnovatorDataType.Boolean: return "CHAR(1)";
				case InnovatorDataType.Item:
				case InnovatorDataType.Id: return "CHAR(32)";
				case InnovatorDataType.Text:
				case InnovatorDataType.FormattedText: return "NVARCHAR(MAX)";
				default: return "NVARCHAR(4000)";
			}
		}

		/// <summary>The value as a literal of the data type's column type, such as CAST(N'5' AS INT).</summary>
		public string sqlCast(string value, InnovatorDataType dataType)
		{
			return "CAST(N'" + QuoteValue(value) + "' AS " + GetSQLType(dataType) + ")";
		}

		/// <summary>The name of the function that replaces NULL with a default.</summary>
		public string sqlNull()
		{
			return "ISNULL";
		}

		/// <summary>
		/// The table hint that keeps a cache query to committed rows: READCOMMITTED while this
		/// connection reads uncommitted data, else none. withClause gives it as " WITH (...)" to follow
		/// a table name; without, the bare hint joins a caller's own WITH list.
		/// </summary>
		public string GetIsolationLevelSqlHintsForCacheQueries(bool withClause)
		{
			if (IsolationLevel != IsolationLevel.ReadUncommitted)
				return string.Empty;
			return withClause ? " WITH (READCOMMITTED)" : "READCOMMITTED";
		}

		#endregion

		#region Commands

		/// <summary>The command runs on this connection, in its transaction if one is open.</summary>
		public DbCommand CreateCommand(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			DbCommand command = CurrentConnection.CreateCommand();
			command.CommandText = sql;
			command.CommandTimeout = CommandTimeout;
			command.Transaction = _transaction;
			if (parameters != null)
			{
				foreach (InnovatorDBCommandParameter parameter in parameters)
				{
					DbParameter dbParameter = command.CreateParameter();
					dbParameter.ParameterName = parameter.Name;
					dbParameter.DbType = GetDbType(parameter.DataType);
					dbParameter.Value = parameter.Value ?? DBNull.Value;
					ConfigureParameter(dbParameter, parameter);
					command.Parameters.Add(dbParameter);
				}
			}
			return command;
		}

		/// <summary>Sets what the provider's own parameter needs beyond name, type and value (a table type's name).</summary>
		protected virtual void ConfigureParameter(DbParameter dbParameter, InnovatorDBCommandParameter parameter)
		{
		}

		/// <summary>Booleans travel as the "0"/"1" text they are stored as.</summary>
		private static DbType GetDbType(InnovatorDataType dataType)
		{
			switch (dataType)
			{
				case InnovatorDataType.Structured: return DbType.Object;
				case InnovatorDataType.Integer: return DbType.Int32;
				case InnovatorDataType.Float: return DbType.Double;
				case InnovatorDataType.Decimal: return DbType.Decimal;
				case InnovatorDataType.Date: return DbType.DateTime;
				default: return DbType.String;
			}
		}

		public static InnovatorDataSet ExecuteSelectCommand(DbCommand command)
		{
			using (command)
			{
				OpenConnection(command);
				using (DbDataReader reader = command.ExecuteReader())
				{
					return new InnovatorDataSet(reader);
				}
			}
		}

		private static void OpenConnection(DbCommand command)
		{
			if (command.Connection.State != ConnectionState.Open)
				command.Connection.Open();
		}

		public InnovatorDataSet ExecuteSelectCommand(string sql)
		{
			return ExecuteSelectCommand(sql, null);
		}

		public InnovatorDataSet ExecuteSelectCommand(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			return ExecuteSelectCommand(CreateCommand(sql, parameters));
		}

		public int ExecuteSQL(string sql)
		{
			return ExecuteSQL(sql, null);
		}

		public int ExecuteSQL(string sql, InnovatorDBCommandParameterCollection parameters)
		{
			using (DbCommand command = CreateCommand(sql, parameters))
			{
				OpenConnection(command);
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Steps the current value of the Sequence row whose column criteriaName equals criteriaValue
		/// and answers it as PREFIX, the number left-padded with PAD_WITH to PAD_TO places, SUFFIX;
		/// an empty string when no row matches.
		/// </summary>
		public string GetNextSequenceValue(string criteriaName, string criteriaValue)
		{
			string table = GetTableName("Sequence");
			string where = " WHERE " + QuoteName(criteriaName.ToUpper(CultureInfo.InvariantCulture)) + "=@value";
			var parameters = new InnovatorDBCommandParameterCollection { { "@value", InnovatorDataType.String, criteriaValue } };
			ExecuteSQL("UPDATE " + table + " SET [CURRENT_VALUE]=[CURRENT_VALUE]+[STEP]" + where, parameters);
			using InnovatorDataSet rs = ExecuteSelectCommand("SELECT [PREFIX],[SUFFIX],[PAD_TO],[PAD_WITH],[CURRENT_VALUE] FROM " + table + where, parameters);
			if (rs.Eof)
				return string.Empty;
			string number = rs.GetValue<long>("CURRENT_VALUE").ToString(CultureInfo.InvariantCulture);
			string padWith = rs.GetValue<string>("PAD_WITH");
			if (!string.IsNullOrEmpty(padWith))
				number = number.PadLeft(rs.GetValue<int>("PAD_TO"), padWith[0]);
			return rs.GetValue<string>("PREFIX") + number + rs.GetValue<string>("SUFFIX");
		}

		#endregion

		#region Schema

		public bool TableExists(string tableName)
		{
			using InnovatorDataSet rs = ExecuteSelectCommand(
				"SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE [TABLE_SCHEMA]=@schema AND [TABLE_NAME]=@table",
				SchemaTableParameters(tableName));
			return !rs.Eof;
		}

		/// <summary>The name of the table's unique constraint, or null when it has none.</summary>
		public string GetExistentUConstrName(string tableName)
		{
			using InnovatorDataSet rs = ExecuteSelectCommand(
				"SELECT [CONSTRAINT_NAME] FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS WHERE [TABLE_SCHEMA]=@schema AND [TABLE_NAME]=@table AND [CONSTRAINT_TYPE]='UNIQUE'",
				SchemaTableParameters(tableName));
			return rs.Eof ? null : rs.GetValue<string>("CONSTRAINT_NAME");
		}

		private InnovatorDBCommandParameterCollection SchemaTableParameters(string tableName)
		{
			return new InnovatorDBCommandParameterCollection
			{
				{ "@schema", InnovatorDataType.String, Schema },
				{ "@table", InnovatorDataType.String, GenerateTableName(tableName) },
			};
		}

		/// <summary>Whether the secured function (schema secured) of that name exists.</summary>
		public bool SecuredFunctionExists(string securedFunctionName)
		{
			var parameters = new InnovatorDBCommandParameterCollection
			{
				{ "@name", InnovatorDataType.String, QuoteName("secured") + "." + QuoteName(GenerateTableName(securedFunctionName)) },
			};
			using InnovatorDataSet rs = ExecuteSelectCommand("SELECT 1 FROM [sys].[objects] WHERE object_id = OBJECT_ID(@name) AND type = 'IF'", parameters);
			return !rs.Eof;
		}

		public string GetNewUConstrName()
		{
			return "UC_" + Guid.NewGuid().ToString("N").ToUpper(CultureInfo.InvariantCulture);
		}

		#endregion

		#region Rights and locks

		/// <summary>
		/// Runs the action with the rights to change the database's schema. The server reaches each
		/// database through the one login of its connection string, so the action runs on this
		/// connection.
		/// </summary>
		public void ExecuteAsPrivilegedUser(Action action)
		{
			action();
		}

		/// <summary>
		/// Runs the action on a new connection of its own, outside this connection's transaction, so
		/// what it writes is committed whatever becomes of that transaction.
		/// </summary>
		public virtual void ExecuteAsRegularInSeparateConnectionPool(Action action)
		{
			DbConnection connection = _connection;
			DbTransaction transaction = _transaction;
			_connection = CreateConnection();
			_transaction = null;
			try
			{
				action();
			}
			finally
			{
				_connection.Dispose();
				_connection = connection;
				_transaction = transaction;
			}
		}

		/// <summary>A lock on a name, shared by every server on this database.</summary>
		public DBClasses.SQLServerDatabaseLocker CreateDatabaseLocker()
		{
			return new DBClasses.SQLServerDatabaseLocker(this);
		}

		#endregion

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseConnection();
				_connection?.Dispose();
				_connection = null;
			}
		}
	}
}
