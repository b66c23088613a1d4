// Stand-in for the product's licence service, which is not rebuilt: it holds no feature licence,
// so every feature it is asked for is refused.
using Aras.Server.Core;

namespace Aras.Server.Licensing
{
	public sealed class LicenseManager : ILicenseManager
	{
		public string ConsumeLicense(string featureName)
		{
			throw new InnovatorServerException($"The feature '{featureName}' is not licensed.");
		}
	}
}
