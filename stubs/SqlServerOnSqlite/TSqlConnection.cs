// Stand-in for SQL Server (which cannot run here): a SQLite connection that runs the server's T-SQL.
// Each SQL Server schema is a SQLite database file attached under the schema's name beside the
// configured file; functions, procedures and table types live in the main file's module table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerOnSqlite
{
	/// <summary>
	/// A connection to the stand-in database named by "Data Source" (a file path). Opening it
	/// creates the database from the schema scripts when the file does not exist yet.
	/// </summary>
	public class TSqlConnection : SqliteConnection
	{
		/// <summary>The SQL Server schemas, each kept in its own attached file.</summary>
		public static readonly string[] Schemas = { "innovator", "application", "tz", "secured", "tokenprotected" };

		private static readonly object CreationLock = new object();
		private SqliteTransaction _transaction;
		private Catalog _catalog;

		public TSqlConnection(string connectionString)
			: base(new SqliteConnectionStringBuilder(connectionString) { Pooling = false }.ToString())
		{
		}

		/// <summary>
		/// The folder whose *.sql files build a new database, run in the order of their names.
		/// Default: the Schema folder beside the program.
		/// </summary>
		public static string SchemaFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Schema");

		internal SqliteTransaction ActiveTransaction => _transaction?.Connection == null ? null : _transaction;

		internal Catalog Catalog => _catalog ??= Catalog.Load(this);

		internal void CatalogChanged() => _catalog = null;

		/// <summary>The file that holds the schema: "App_Data/Backend.db" keeps innovator in "App_Data/Backend.innovator.db".</summary>
		public static string SchemaFile(string mainFile, string schema) =>
			Path.Combine(Path.GetDirectoryName(mainFile) ?? string.Empty, Path.GetFileNameWithoutExtension(mainFile) + "." + schema + Path.GetExtension(mainFile));

		public override void Open()
		{
			string file = Path.GetFullPath(DataSource);
			lock (CreationLock)
			{
				if (!File.Exists(file))
					Create(file);
			}
			base.Open();
			Prepare(file);
		}

		private void Prepare(string file)
		{
			// A double-quoted name that names no column is an error, not a string.
			SQLitePCL.raw.sqlite3_db_config(Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DML, 0, out _);
			SQLitePCL.raw.sqlite3_db_config(Handle, SQLitePCL.raw.SQLITE_DBCONFIG_DQS_DDL, 0, out _);
			foreach (string schema in Schemas)
				Execute($"ATTACH DATABASE '{SchemaFile(file, schema).Replace("'", "''")}' AS \"{schema}\"");
			Functions.Register(this);
			Execute(Catalog.TableSql + Catalog.ViewsSql);
			_catalog = null;
		}

		/// <summary>A new database: the files, the module table, then every schema script.</summary>
		private void Create(string file)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			try
			{
				base.Open();
				Prepare(file);
				Execute("PRAGMA main.journal_mode=WAL;" + string.Concat(Schemas.Select(s => $"PRAGMA \"{s}\".journal_mode=WAL;")));
				using (var transaction = BeginTransaction())
				{
					foreach (string script in Directory.GetFiles(SchemaFolder, "*.sql").OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
					{
						using var command = CreateDbCommand();
						command.CommandText = File.ReadAllText(script);
						command.ExecuteNonQuery();
					}
					transaction.Commit();
				}
				base.Close();
			}
			catch
			{
				base.Close();
				SqliteConnection.ClearAllPools();
				foreach (string path in Schemas.Select(s => SchemaFile(file, s)).Append(file))
					foreach (string suffix in new[] { "", "-wal", "-shm", "-journal" })
						File.Delete(path + suffix);
				throw;
			}
		}

		/// <summary>The transaction that has taken the single writer's lock for its writes (see Runner).</summary>
		internal SqliteTransaction WritingTransaction { get; set; }

		private void Execute(string sql)
		{
			using var command = new SqliteCommand(sql, this, ActiveTransaction);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// A T-SQL command, as DbConnection.CreateCommand gives it; SqliteConnection.CreateCommand
		/// stays SQLite's own, which the provider itself uses.
		/// </summary>
		protected override DbCommand CreateDbCommand() => new TSqlCommand { Connection = this, Transaction = ActiveTransaction };

		/// <summary>
		/// SQLite has no read committed or snapshot isolation: every level but read uncommitted
		/// runs as serializable. Transactions are deferred, so a reading transaction does not hold
		/// the single writer's lock.
		/// </summary>
		public override SqliteTransaction BeginTransaction(IsolationLevel isolationLevel, bool deferred)
		{
			var level = isolationLevel == IsolationLevel.ReadUncommitted || isolationLevel == IsolationLevel.Unspecified
				? isolationLevel
				: IsolationLevel.Serializable;
			return _transaction = base.BeginTransaction(level, deferred: true);
		}
	}
}
