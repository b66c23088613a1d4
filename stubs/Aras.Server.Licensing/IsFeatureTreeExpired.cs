// Stand-in for the product's feature-tree licence check, which is not rebuilt: the stand-in licence
// service holds no feature, so the feature tree always counts as expired.
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Core
{
	public sealed class IsFeatureTreeExpired
	{
		public IsFeatureTreeExpired(IErrorLookup errorLookup)
		{
		}

		public bool IsExpired()
		{
			return true;
		}
	}
}
