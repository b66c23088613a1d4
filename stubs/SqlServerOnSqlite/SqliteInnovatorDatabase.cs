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
	}
}
