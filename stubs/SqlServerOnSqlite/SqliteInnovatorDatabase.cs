// Part of the SQL Server stand-in: the server's database connection (093's InnovatorDatabase) on the
// stand-in, chosen by a database entry whose provider is "Sqlite".
using System.Data.Common;
using Aras.Server.Core;

namespace SqlServerOnSqlite
{
	public sealed class SqliteInnovatorDatabase : InnovatorDatabase
	{
		private readonly string _connectionString;

		/// <param name="connectionString">"Data Source=" and the database file, relative to the current directory.</param>
		public SqliteInnovatorDatabase(string connectionString, ApplicationIntent applicationIntent)
			: base(applicationIntent)
		{
			_connectionString = connectionString;
		}

		protected override DbConnection CreateConnection() => new TSqlConnection(_connectionString);

		/// <summary>
		/// SQLite has one writer: a second connection's write waits for this connection's transaction
		/// once that has written. Within a transaction the action runs on this connection, so what it
		/// writes is read back (and goes with the transaction); without one it runs on a connection of
		/// its own, as on SQL Server.
		/// </summary>
		public override void ExecuteAsRegularInSeparateConnectionPool(System.Action action)
		{
			if (HasActiveTransaction)
				action();
			else
				base.ExecuteAsRegularInSeparateConnectionPool(action);
		}
	}
}
