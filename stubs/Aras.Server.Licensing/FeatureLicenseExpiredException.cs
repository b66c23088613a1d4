// Stand-in for the licence service's refusals. The stand-in licence service holds no licence: it
// raises FeatureNotFoundException for every feature and none of the others; the server's filters catch them by type.
using System;
using Aras.Server.Core;

namespace Aras.Server.Licensing
{
	/// <summary>What a licence check found wrong.</summary>
	public interface IExceptionDetail
	{
	}

	public sealed class ExpiredLicenseDetails : IExceptionDetail
	{
		public DateTime ExpirationDate { get; set; }
	}

	public sealed class FeatureLicenseExpiredException : InnovatorServerException
	{
		private FeatureLicenseExpiredException(string message, IExceptionDetail failedDetails) : base(message)
		{
			FailedDetails = failedDetails;
		}

		public IExceptionDetail FailedDetails { get; }

		public static FeatureLicenseExpiredException Create(string message, IExceptionDetail failedDetails)
		{
			return new FeatureLicenseExpiredException(message, failedDetails);
		}
	}
}

namespace Aras.Server.Licensing
{
	/// <summary>The licence service knows no licence of the feature (the stand-in's answer to every feature).</summary>
	public sealed class FeatureNotFoundException : InnovatorServerException
	{
		public FeatureNotFoundException(string message) : base(message)
		{
		}
	}

	public sealed class FeatureLicenseValidationException : InnovatorServerException
	{
		public FeatureLicenseValidationException(string message) : base(message)
		{
		}
	}

	public sealed class FeatureLicenseVerificationException : InnovatorServerException
	{
		public FeatureLicenseVerificationException(string message) : base(message)
		{
		}
	}

	public sealed class FeatureHasNoLicensesException : InnovatorServerException
	{
		public FeatureHasNoLicensesException(string message) : base(message)
		{
		}
	}
}
