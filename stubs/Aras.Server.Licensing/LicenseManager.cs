// Stand-in for the product's licence service, which is not rebuilt: it holds no feature licence,
// so every feature it is asked for is refused.
using Aras.Server.Core;

namespace Aras.Server.Licensing
{
	public sealed class LicenseManager : ILicenseManager
	{
		private const string NoLicenceService = "The licence service is not available: no feature tree or licence can be read or imported.";

		public string ConsumeLicense(string featureName)
		{
			throw new FeatureNotFoundException($"The feature '{featureName}' is not licensed.");
		}

		public string GetServerInfo()
		{
			throw new InnovatorServerException(NoLicenceService);
		}

		public string GetFeatureTree()
		{
			throw new InnovatorServerException(NoLicenceService);
		}

		public void UpdateFeatureTree(string encryptedFeatureTree)
		{
			throw new InnovatorServerException(NoLicenceService);
		}

		public void ImportFeatureLicense(string encryptedFeatureLicense)
		{
			throw new InnovatorServerException(NoLicenceService);
		}
	}
}
