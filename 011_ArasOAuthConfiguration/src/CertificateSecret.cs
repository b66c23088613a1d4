using System;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration
{
    /// <summary>
    /// A client secret; callers cast it to the kind they handle.
    /// </summary>
    internal abstract class BaseSecret
    {
    }

    /// <summary>
    /// A secret proved by a certificate: the client signs JWT assertions with it and the server
    /// checks them against it.
    /// </summary>
    internal class CertificateSecret : BaseSecret
    {
        private readonly Lazy<X509Certificate2> _certificate;

        internal CertificateSecret(Lazy<X509Certificate2> certificate, int assertionTokenLifetime = Constants.AssertionTokenLifetimeDefaultValue)
        {
            _certificate = certificate;
            AssertionTokenLifetime = assertionTokenLifetime;
        }

        /// <summary>
        /// Loaded on first read.
        /// </summary>
        internal X509Certificate2 Certificate => _certificate.Value;

        /// <summary>
        /// Seconds.
        /// </summary>
        internal int AssertionTokenLifetime { get; }
    }
}
