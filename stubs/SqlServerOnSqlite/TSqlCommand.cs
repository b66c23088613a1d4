// Part of the SQL Server stand-in: a command whose text is T-SQL. It is translated into SQLite
// statements and the few steps SQLite has no statement for (IF, WHILE, variables), which run here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace SqlServerOnSqlite
{
	public class TSqlCommand : SqliteCommand
	{
		private CommandType _commandType = CommandType.Text;

		/// <summary>Text, or StoredProcedure for a command whose text names a procedure.</summary>
		public override CommandType CommandType
		{
			get => _commandType;
			set => _commandType = value;
		}

		public override void Prepare()
		{
		}

		/// <summary>Its reader is not a SqliteDataReader: read through DbCommand.ExecuteReader.</summary>
		public override SqliteDataReader ExecuteReader(CommandBehavior behavior) =>
			throw new NotSupportedException("Read a T-SQL command through DbCommand.ExecuteReader.");

		public override int ExecuteNonQuery()
		{
			var runner = CreateRunner(out var steps);
			runner.Run(steps, false);
			return runner.RecordsAffected;
		}

		public override object ExecuteScalar()
		{
			using DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default);
			return reader.Read() ? reader.GetValue(0) : null;
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			var runner = CreateRunner(out var steps);
			// One query alone is read as it runs; anything else is run through and its results kept.
			if (steps.Count == 1 && steps[0] is SqlStep { ReturnsRows: true } query)
			{
				var command = runner.CreateCommand(query);
				return new TypedReader(command.ExecuteReader(), command);
			}
			runner.Run(steps, true);
			var tables = runner.Results.Count > 0 ? runner.Results.ToArray() : new[] { new DataTable() };
			return new DataTableReader(tables);
		}

		private Runner CreateRunner(out List<Step> steps)
		{
			var connection = Connection as TSqlConnection ?? throw new InvalidOperationException("A T-SQL command needs a TSqlConnection.");
			if (connection.State != ConnectionState.Open)
				throw new InvalidOperationException("ExecuteReader requires an open connection.");
			var values = new Dictionary<string, object>(StringComparer.Ordinal);
			var tableParameters = new Dictionary<string, string[]>(StringComparer.Ordinal);
			foreach (SqliteParameter parameter in Parameters)
			{
				string name = parameter.ParameterName;
				if (!name.StartsWith("@", StringComparison.Ordinal))
					name = "@" + name.TrimStart(':', '$');
				name = name.ToLowerInvariant();
				if (!values.ContainsKey(name))
					values[name] = Value(parameter, name, tableParameters);
			}
			steps = TSqlTranslator.Translate(connection, CommandText, CommandType, tableParameters);
			return new Runner(connection, (SqliteTransaction)Transaction ?? connection.ActiveTransaction, CommandTimeout, values);
		}

		/// <summary>Values as SQLite stores them: dates as text, a table as a JSON array of its rows; the text of
		/// a date or whole number parameter as SQL Server converts it.</summary>
		private static object Value(SqliteParameter parameter, string name, Dictionary<string, string[]> tableParameters)
		{
			object value = parameter.Value ?? DBNull.Value;
			switch (value)
			{
				case DataTable table:
					tableParameters[name] = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
					return JsonSerializer.Serialize(table.Rows.Cast<DataRow>().Select(r => table.Columns.Cast<DataColumn>()
						.ToDictionary(c => c.ColumnName, c => r.IsNull(c) ? null : r[c] is DateTime d ? Functions.Text(d) : r[c])));
				case string s when parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2 || parameter.DbType == DbType.Date:
					return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? Functions.Text(date) : s;
				case string s when parameter.DbType == DbType.Int16 || parameter.DbType == DbType.Int32 || parameter.DbType == DbType.Int64:
					return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? number : s;
				case DateTime d:
					return Functions.Text(d);
				case DateTimeOffset o:
					return o.ToString(Functions.DateFormat + " zzz", CultureInfo.InvariantCulture);
				case bool b:
					return b ? 1 : 0;
				case Guid g:
					return g.ToString("D").ToUpperInvariant();
				default:
					return value;
			}
		}
	}

	/// <summary>Runs translated steps on one connection, with the command's parameters and the batch's variables.</summary>
	internal sealed class Runner
	{
		private readonly TSqlConnection _connection;
		private readonly SqliteTransaction _transaction;
		private readonly int _timeout;
		private readonly Dictionary<string, object> _values;

		public Runner(TSqlConnection connection, SqliteTransaction transaction, int timeout, Dictionary<string, object> values)
		{
			_connection = connection;
			_transaction = transaction;
			_timeout = timeout;
			_values = values;
		}

		public List<DataTable> Results { get; } = new List<DataTable>();

		public int RecordsAffected { get; private set; } = -1;

		public SqliteCommand CreateCommand(SqlStep step)
		{
			var command = new SqliteCommand(step.Sql, _connection, _transaction) { CommandTimeout = _timeout };
			foreach (string name in step.Variables)
			{
				if (step.Constants.TryGetValue(name, out object constant))
					command.Parameters.AddWithValue(name, constant);
				else if (_values.TryGetValue(name, out object value))
					command.Parameters.AddWithValue(name, value);
				else
					throw new SqliteException("Must declare the scalar variable \"" + name + "\".", 1);
			}
			return command;
		}

		/// <summary>False when a RETURN ends the batch.</summary>
		public bool Run(List<Step> steps, bool keepResults)
		{
			foreach (Step step in steps)
			{
				switch (step)
				{
					case SqlStep sql:
						if (!sql.ReturnsRows)
							BeginWriting();
						using (var command = CreateCommand(sql))
						{
							if (sql.ReturnsRows && keepResults)
							{
								using var reader = new TypedReader(command.ExecuteReader(), null);
								var table = new DataTable { Locale = CultureInfo.InvariantCulture };
								table.Load(reader);
								Results.Add(table);
							}
							else
							{
								int changed = command.ExecuteNonQuery();
								if (sql.Required != null && changed <= 0)
									throw new SqliteException(sql.Required, 1);
								if (!sql.ReturnsRows && changed >= 0)
									RecordsAffected = Math.Max(RecordsAffected, 0) + changed;
							}
						}
						if (sql.ChangesCatalog)
							_connection.CatalogChanged();
						break;
					case IfStep condition:
						if (!Run(IsTrue(condition.Condition) ? condition.Then : condition.Else, keepResults))
							return false;
						break;
					case WhileStep loop:
						while (IsTrue(loop.Condition))
							if (!Run(loop.Body, keepResults))
								return false;
						break;
					case SetStep set:
						Assign(set);
						break;
					case ReturnStep:
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Before its first write, a transaction ends the snapshot its reads took (a commit of nothing)
		/// and takes the single writer's lock with a fresh one, waiting for the writer of the moment:
		/// as under SQL Server's read committed, a request that read while another one wrote and
		/// committed still writes, where its old snapshot could never take the lock.
		/// </summary>
		private void BeginWriting()
		{
			if (_transaction == null || _connection.WritingTransaction == _transaction)
				return;
			// SQLite waits for the lock itself: a BEGIN refused on one of the attached schemas would
			// roll back, which the provider takes for the end of the request's transaction.
			SQLitePCL.raw.sqlite3_exec(_connection.Handle, "COMMIT");
			SQLitePCL.raw.sqlite3_busy_timeout(_connection.Handle, _timeout > 0 ? _timeout * 1000 : int.MaxValue);
			int result = SQLitePCL.raw.sqlite3_exec(_connection.Handle, "BEGIN IMMEDIATE");
			SQLitePCL.raw.sqlite3_busy_timeout(_connection.Handle, 0);
			SqliteException.ThrowExceptionForRC(result, _connection.Handle);
			_connection.WritingTransaction = _transaction;
		}

		private bool IsTrue(SqlStep condition)
		{
			using var command = CreateCommand(condition);
			return Convert.ToInt64(command.ExecuteScalar() ?? 0L, CultureInfo.InvariantCulture) != 0;
		}

		/// <summary>As T-SQL: SET gives NULL for no row; SELECT @v = ... leaves the variables when no row comes and takes the last row.</summary>
		private void Assign(SetStep set)
		{
			if (set.Query == null)
			{
				foreach (string name in set.Variables)
					_values[name] = DBNull.Value;
				return;
			}
			using var command = CreateCommand(set.Query);
			using var reader = command.ExecuteReader();
			bool any = false;
			while (reader.Read())
			{
				any = true;
				for (int i = 0; i < set.Variables.Count; i++)
					_values[set.Variables[i]] = reader.GetValue(i);
			}
			if (!any && set.IsSet)
				foreach (string name in set.Variables)
					_values[name] = DBNull.Value;
		}
	}

	internal abstract class Step
	{
	}

	internal sealed class SqlStep : Step
	{
		public SqlStep(string sql, IEnumerable<string> variables, bool returnsRows)
		{
			Sql = sql;
			Variables = variables.Distinct().ToList();
			ReturnsRows = returnsRows;
		}

		public string Sql { get; }
		/// <summary>The parameters and variables the SQL names, in lower case.</summary>
		public List<string> Variables { get; }
		public bool ReturnsRows { get; }
		public Dictionary<string, object> Constants { get; } = new Dictionary<string, object>();
		public bool ChangesCatalog { get; set; }
		/// <summary>When set, the error raised if the statement changes no row.</summary>
		public string Required { get; set; }
	}

	internal sealed class IfStep : Step
	{
		public SqlStep Condition;
		public List<Step> Then;
		public List<Step> Else;
	}

	internal sealed class WhileStep : Step
	{
		public SqlStep Condition;
		public List<Step> Body;
	}

	internal sealed class SetStep : Step
	{
		public List<string> Variables;
		/// <summary>Null sets the variables to NULL.</summary>
		public SqlStep Query;
		/// <summary>SET (rather than SELECT @v = ...): no row gives NULL.</summary>
		public bool IsSet;
	}

	internal sealed class ReturnStep : Step
	{
	}
}
