// Stand-in for SQL Server (which cannot run here): a SQLite connection that runs the server's T-SQL.
// Each SQL Server schema is a SQLite database file attached under the schema's name beside the
// configured file; functions, procedures and table types live in the main file's module table.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading;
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
		/// <summary>The connection whose server transaction this flow (a request) began last.</summary>
		private static readonly AsyncLocal<TSqlConnection> FlowTransaction = new AsyncLocal<TSqlConnection>();
		private SqliteTransaction _transaction;
		private ServerTransaction _serverTransaction;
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

		private TSqlConnection _host;
		private int _thread;

		/// <summary>
		/// The connection on which this one's commands run: while its transaction is a savepoint of
		/// another's, that one; without a transaction of its own (a connection 043 clones), the
		/// transaction this flow began, once that has written and when asked on the thread that began
		/// it (a write of its own would wait for that transaction's end, which waits for it).
		/// </summary>
		internal TSqlConnection Host => _host ?? (FlowTransaction.Value is TSqlConnection open && open != this && _serverTransaction == null && open.ActiveTransaction != null
			&& open._thread == Environment.CurrentManagedThreadId && open.ConnectionString == ConnectionString ? open : null);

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
		/// runs as serializable.
		/// </summary>
		public override SqliteTransaction BeginTransaction(IsolationLevel isolationLevel, bool deferred)
		{
			var level = isolationLevel == IsolationLevel.ReadUncommitted || isolationLevel == IsolationLevel.Unspecified
				? isolationLevel
				: IsolationLevel.Serializable;
			return _transaction = base.BeginTransaction(level, deferred);
		}

		/// <summary>
		/// The server's transaction. SQL Server reads what is committed; SQLite reads a snapshot taken
		/// at a transaction's first statement, and a transaction whose snapshot is older than another's
		/// commit can never write (it waits out the command timeout). So until its first write its
		/// statements run outside it, each reading what is committed, and that write begins SQLite's
		/// transaction with the one writer's lock (BEGIN IMMEDIATE), under which what it reads stays
		/// current. One begun while another connection of the same flow and database has one open (a
		/// separate transaction of the request) is a savepoint of that one: a transaction of its own
		/// could not write before the request's ends, which waits for it.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			TSqlConnection open = FlowTransaction.Value;
			if (open != null && open != this && open._serverTransaction != null && open.ConnectionString == ConnectionString)
				return new Savepoint(this, open);
			FlowTransaction.Value = this;
			_thread = Environment.CurrentManagedThreadId;
			return _serverTransaction = new ServerTransaction(this, isolationLevel);
		}

		/// <summary>Before a statement that writes: begins the server's transaction in SQLite, waiting up to the timeout for the lock.</summary>
		internal void Writing(int timeout)
		{
			if (_serverTransaction == null || ActiveTransaction != null)
				return;
			DefaultTimeout = timeout;
			BeginTransaction(_serverTransaction.IsolationLevel, deferred: false);
		}

		private sealed class ServerTransaction : DbTransaction
		{
			private readonly TSqlConnection _connection;

			public ServerTransaction(TSqlConnection connection, IsolationLevel isolationLevel)
			{
				_connection = connection;
				IsolationLevel = isolationLevel;
			}

			public override IsolationLevel IsolationLevel { get; }

			protected override DbConnection DbConnection => _connection;

			public override void Commit() => End()?.Commit();

			public override void Rollback() => End()?.Rollback();

			protected override void Dispose(bool disposing)
			{
				if (_connection._serverTransaction == this)
					End()?.Dispose();
			}

			/// <summary>SQLite's transaction, when a write has begun it.</summary>
			private SqliteTransaction End()
			{
				_connection._serverTransaction = null;
				return _connection.ActiveTransaction;
			}
		}

		/// <summary>
		/// Committed, it is released into the other transaction and goes with it: seen by others and
		/// kept only when that one commits. Rolled back, its work alone is undone.
		/// </summary>
		private sealed class Savepoint : DbTransaction
		{
			private readonly TSqlConnection _connection;
			private readonly SqliteTransaction _outer;
			private readonly string _name = "separate" + Guid.NewGuid().ToString("N");

			public Savepoint(TSqlConnection connection, TSqlConnection host)
			{
				host.Writing(host.DefaultTimeout);
				_connection = connection;
				_outer = host.ActiveTransaction;
				_outer.Save(_name);
				connection._host = host;
			}

			public override IsolationLevel IsolationLevel => _outer.IsolationLevel;

			protected override DbConnection DbConnection => _connection;

			public override void Commit()
			{
				_connection._host = null;
				_outer.Release(_name);
			}

			public override void Rollback()
			{
				_connection._host = null;
				_outer.Rollback(_name);
				_outer.Release(_name);
			}
		}
	}
}
