using System;
using System.Security.Cryptography.X509Certificates;

namespace Aras.IOM.OAuth
{
    internal class JwtBearerClientAssertionProviderOptions
    {
        /// <summary>
        /// The assertion's issuer and subject.
        /// </summary>
        internal string ClientId { get; set; }

        internal string Audience { get; set; }

        /// <summary>
        /// Signs the assertion with its private key.
        /// </summary>
        internal X509Certificate2 Certificate { get; set; }

        internal TimeSpan AssertionTokenLifetime { get; set; }
    }
}
