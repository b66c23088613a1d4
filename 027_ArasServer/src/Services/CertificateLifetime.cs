/*
 * Classifies the signing certificate's remaining lifetime, limiting checks per logon user and
 * database through a validation cache. Validate first asks the cache whether the current pair was
 * checked recently and, if so, returns null. Otherwise it compares the certificate's NotAfter in
 * UTC with now, marks the pair validated for ValidationPeriod, and returns the status.
 */
using Aras.OAuth.Configuration;
using Aras.Server.Core;

namespace Aras.Server.Services
{
    internal enum CertificateLifetimeStatus
    {
        Valid = 1,
        PreExpired = 2,
        Expired = 3,
    }

    internal interface ICertificateLifetime
    {
        CertificateLifetimeStatus? Validate();
    }
}

namespace Aras.Server.Services
{
    using System;
    using Aras.OAuth.TokenValidation;
    using Aras.Server.Core.Abstractions.Internal;

    /// <summary>
    /// The lifetime of the certificate access tokens are signed with: expired after its NotAfter
    /// date, pre-expired within PreExpirationPeriod of it. Each user and database is checked once
    /// per ValidationPeriod; between checks the status is null.
    /// </summary>
    internal class CertificateLifetime : ICertificateLifetime
    {
        internal static readonly TimeSpan PreExpirationPeriod = TimeSpan.FromDays(30);
        internal static readonly TimeSpan ValidationPeriod = TimeSpan.FromHours(1);

        private readonly TokenValidationOptions _tokenValidationOptions;
        private readonly ICertificateLifetimeValidationCache _validationCache;
        private readonly ILogonUserInfo _logonUserInfo;

        public CertificateLifetime(
            TokenValidationOptions tokenValidationOptions,
            ICertificateLifetimeValidationCache validationCache,
            ILogonUserInfo logonUserInfo)
        {
            _tokenValidationOptions = tokenValidationOptions;
            _validationCache = validationCache;
            _logonUserInfo = logonUserInfo;
        }

        public CertificateLifetimeStatus? Validate()
        {
            // Null signals that this call skipped the check; it is not a status value.
            if (_validationCache.Validated(_logonUserInfo.ArasUserId, _logonUserInfo.ArasDataBaseName))
            {
                return null;
            }

            var expirationDate = _tokenValidationOptions.SigningCertificate.NotAfter.ToUniversalTime();
            var now = DateTime.UtcNow;
            // Example: with NotAfter 20 days away, the first test fails and 20 <= 30 days gives
            // PreExpired. At exactly 30 days it is still PreExpired, and at or past NotAfter it is
            // Expired.
            var status = expirationDate <= now ? CertificateLifetimeStatus.Expired
                : expirationDate - now <= PreExpirationPeriod ? CertificateLifetimeStatus.PreExpired
                : CertificateLifetimeStatus.Valid;

            // The pair is marked only after the status is computed, so an exception while reading
            // the certificate leaves it unmarked and the next call checks again.
            _validationCache.SetValidated(_logonUserInfo.ArasUserId, _logonUserInfo.ArasDataBaseName, ValidationPeriod);
            return status;
        }
    }
}
