/*
 * Settings for token validation. Issuer and SigningCertificate are required. RequiredScopes may be
 * null and is then treated as empty. CacheDuration caps cache entry lifetime, and ClockSkew
 * applies to token lifetime checks and extends cache expiry.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.TokenValidation
{
    internal class TokenValidationOptions
    {
        internal string Issuer { get; set; } = null!;

        internal X509Certificate2? SigningCertificate { get; set; }

        internal IEnumerable<RequiredScope> RequiredScopes { get; set; } = null!;

        internal bool EnableCache { get; set; }

        internal TimeSpan CacheDuration { get; set; }

        internal TimeSpan ClockSkew { get; set; }
    }
}
