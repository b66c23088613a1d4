// Stand-in for the product's consumed-licence storage, which is not rebuilt: the stand-in
// LicenseManager grants no licence, so no holder ever holds one and there is nothing to release.
using System.Collections.Generic;

namespace Aras.Server.Licensing
{
	public sealed class LicenseStorage : ILicenseStorage
	{
		public IReadOnlyDictionary<string, IReadOnlyCollection<string>> GetConsumedLicenses()
		{
			return new Dictionary<string, IReadOnlyCollection<string>>();
		}

		public void ReleaseAllLicenses(string licenseHolderId)
		{
		}
	}
}
