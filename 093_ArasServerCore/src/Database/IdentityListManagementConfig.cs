namespace Aras.Server.Core.ConfigSections
{
	/// <summary>
	/// How long stored identity lists live: each interval as TimeSpan text ("7.00:00:00"); an unset
	/// one keeps its default.
	/// </summary>
	public class IdentityListManagementConfig
	{
		/// <summary>How long a list stays in the server's memory cache.</summary>
		public string CacheRecordExpirationInterval { get; set; }

		/// <summary>How long a list unused stays in the database.</summary>
		public string DbRecordExpirationInterval { get; set; }

		/// <summary>How often a list's last activity time is written.</summary>
		public string LastActivityTimeUpdateInterval { get; set; }

		/// <summary>How often expired lists are deleted.</summary>
		public string ExpiredRecordsCleanupInterval { get; set; }
	}
}
