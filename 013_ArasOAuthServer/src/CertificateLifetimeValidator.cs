/*
 * Sorts a certificate into valid, pre-expired or expired by comparing its remaining lifetime
 * against an injected clock and the pre-expiration window from Constants.
 */
namespace Aras.OAuth.Server;

using System;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Authentication;

internal class CertificateLifetimeValidator : ICertificateLifetimeValidator
{
	private static readonly TimeSpan CertificatesPreExpirationTime = TimeSpan.FromDays(Constants.CertificatesPreExpirationDaysCount);

	private readonly ISystemClock _clock;

	public CertificateLifetimeValidator(ISystemClock clock)
	{
		this._clock = clock;
	}

	public CertificateValidationResult Validate(X509Certificate2 certificate)
	{
		// NotAfter is in local time, so it is converted to UTC before being subtracted from the
		// clock's UtcNow.
		var timeLeftBeforeCertificateExpiration = certificate.NotAfter.ToUniversalTime() - this._clock.UtcNow;

		if (timeLeftBeforeCertificateExpiration > CertificatesPreExpirationTime)
		{
			return CertificateValidationResult.Valid;
		}

		// Both bounds are inclusive. With the 30-day window, 31 days left is Valid, 10 days or
		// exactly 0 is PreExpired, and any negative span is Expired.
		if (timeLeftBeforeCertificateExpiration >= TimeSpan.Zero &&
			timeLeftBeforeCertificateExpiration <= CertificatesPreExpirationTime)
		{
			return CertificateValidationResult.PreExpired;
		}

		return CertificateValidationResult.Expired;
	}
}
