using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// Contains configuration settings for validating tokens.
    /// </summary>
    internal class TokenValidationConfiguration : BaseConfiguration
    {
        /// <summary>
        /// Loaded lazily and cached after the first successful read.
        /// </summary>
        private readonly Lazy<X509Certificate2> _certificate;

        internal TokenValidationConfiguration(
            string serverId,
            IEnumerable<RequiredScope> requiredScopes,
            Lazy<X509Certificate2> certificate,
            CacheConfiguration cacheConfiguration,
            int clockSkew) : base(serverId)
        {
            RequiredScopes = requiredScopes;
            _certificate = certificate;
            CacheConfiguration = cacheConfiguration;
            // The skew is given in seconds; for example, 300 becomes a TimeSpan of five minutes.
            ClockSkew = TimeSpan.FromSeconds(clockSkew);
        }

        /// <summary>
        /// Gets a <see cref="RequiredScopes"/> value.
        /// </summary>
        internal IEnumerable<RequiredScope> RequiredScopes { get; }

        /// <summary>
        /// Gets a <see cref="Certificate"/> value.
        /// </summary>
        internal X509Certificate2 Certificate => _certificate.Value;

        /// <summary>
        /// Gets a <see cref="CacheConfiguration"/> value.
        /// </summary>
        internal CacheConfiguration CacheConfiguration { get; }

        /// <summary>
        /// Gets ClockSkew value.
        /// </summary>
        internal TimeSpan ClockSkew { get; }
    }
}
