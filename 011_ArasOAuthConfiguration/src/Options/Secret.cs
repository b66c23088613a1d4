/*
 * Describes a client secret. By default it is a JWT-bearer assertion secret with a lifetime of
 * 300. Its CertificateObject is set during post-configuration.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Aras.OAuth.Configuration.Options {
    class Secret {

        public CertificateDescriptor Certificate { get; set; }

        public Lazy<X509Certificate2> CertificateObject { get; set; }

        public string Type { get; set; } = Constants.JwtBearerAssertionType;

        public int AssertionLifetime { get; set; } = Constants.AssertionTokenLifetimeDefaultValue;

    }
}
