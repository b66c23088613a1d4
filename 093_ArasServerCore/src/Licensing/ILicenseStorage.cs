using System.Collections.Generic;

namespace Aras.Server.Licensing
{
	/// <summary>
	/// The licences consumed on this server, by holder: a holder is the session that consumed them.
	/// </summary>
	public interface ILicenseStorage
	{
		/// <summary>Each holder id with the features it holds.</summary>
		IReadOnlyDictionary<string, IReadOnlyCollection<string>> GetConsumedLicenses();

		/// <summary>Frees every licence the holder holds, so others may consume them.</summary>
		void ReleaseAllLicenses(string licenseHolderId);
	}
}
