namespace Aras.Server.Core.ConfigSections
{
	/// <summary>
	/// One configured database: its id and how to reach it.
	/// </summary>
	public class DbConnectionConfig
	{
		public string Id { get; set; }

		/// <summary>The provider's connection string (server, database name and credentials).</summary>
		public string ConnectionString { get; set; }

		/// <summary>Which engine serves the database: empty for SQL Server (the default), "Sqlite" for the SQL Server stand-in under stubs/.</summary>
		public string Provider { get; set; }
	}
}
