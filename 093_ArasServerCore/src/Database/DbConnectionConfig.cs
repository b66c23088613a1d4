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
	}
}
