using Aras.Server.Core;

namespace Aras.Server.LORRELIN
{
	/// <summary>
	/// The outcome of consuming the feature licence: valid once the licence service answered,
	/// else invalid with the error it raised.
	/// </summary>
	public sealed class LorrelinLicenseInfo
	{
		public LorrelinLicenseInfo(string license)
		{
			IsValid = true;
		}

		public LorrelinLicenseInfo(InnovatorServerException failReason)
		{
			FailReason = failReason;
		}

		public bool IsValid { get; }

		public InnovatorServerException FailReason { get; }
	}
}
