using System.Collections.Generic;
using Aras.Server.Core.ConfigSections;

namespace Aras.Server.Core
{
	/// <summary>
	/// The server's settings: operating parameters and the databases it serves.
	/// </summary>
	public interface IInnovatorServerConfig
	{
		/// <summary>The parameter's value, or defaultValue when it is not set.</summary>
		object GetOperatingParameter(string parameterName, object defaultValue);

		/// <summary>The configuration for the database id, or null when there is none.</summary>
		DbConnectionConfig GetDbConnectionConfig(string databaseId);

		IEnumerable<DbConnectionConfig> GetDbConnectionConfigs();

		/// <summary>The served database ids as an XML list for the login dialog.</summary>
		string GetDBListAsXml();

		CacheConfig GetCacheSettings();

		ReportingServicesConfig GetReportingServicesConfig();

		/// <summary>The OAuth servers the clients sign in at: name, and URL pattern (see IServerEnvironment.TransformUrl).</summary>
		IDictionary<string, string> GetOAuthServerUrls();
		/// <summary>The identity list intervals, or null when none is configured.</summary>
		IdentityListManagementConfig GetIdentityListManagementConfig();
	}
}
