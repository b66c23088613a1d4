/*
 * Checks the lifetime of every certificate in the server configuration and logs a warning for each
 * one that is near expiry or already expired. Validate covers the signing certificate first, then
 * each client registry and every secret in it. It passes each certificate, with a readable
 * description, to a helper. The helper asks the injected single-certificate validator for a result
 * and turns that result into a log message. Valid certificates produce no output, and nothing is
 * returned to the caller.
 */
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using Aras.OAuth.Configuration;
using Microsoft.Extensions.Logging;

namespace Aras.OAuth.Server
{
    internal class CertificatesLifetimeValidator : ICertificatesLifetimeValidator
    {
        private readonly ServerConfiguration _serverConfiguration;
        private readonly ICertificateLifetimeValidator _certificateLifetimeValidator;
        private readonly ILogger<CertificatesLifetimeValidator> _logger;

        public CertificatesLifetimeValidator(ServerConfiguration serverConfiguration, ICertificateLifetimeValidator certificateLifetimeValidator, ILogger<CertificatesLifetimeValidator> logger)
        {
            _serverConfiguration = serverConfiguration;
            _certificateLifetimeValidator = certificateLifetimeValidator;
            _logger = logger;
        }

        public void Validate()
        {
            // The description becomes part of the message, for example "The <ServerId> signing
            // certificate will expire in the next 30 days: ...".
            ValidateCertificateLifetime(_serverConfiguration.SigningCertificate, $"{_serverConfiguration.ServerId} signing");

            foreach (var clientConfiguration in _serverConfiguration.ClientRegistries)
            {
                foreach (var clientSecret in clientConfiguration.Secrets)
                {
                    // Every client secret is treated as a CertificateSecret so that its
                    // certificate can be checked.
                    var certificateSecret = (CertificateSecret)clientSecret;
                    ValidateCertificateLifetime(certificateSecret.Certificate, clientConfiguration.Id + " client secret");
                }
            }
        }
        
        private void ValidateCertificateLifetime(X509Certificate2 certificate, string certificateDescription)
        {
            var certificateValidationResult = _certificateLifetimeValidator.Validate(certificate);
            
            if (certificateValidationResult == CertificateValidationResult.PreExpired)
            {
                // Formatting with the invariant culture keeps the logged date independent of the
                // server's locale settings.
                var certificateExpirationDate = certificate.NotAfter.ToString(CultureInfo.InvariantCulture);
                var certificateLifetimeValidationWarning = $"The {certificateDescription} certificate will expire in the next {Constants.CertificatesPreExpirationDaysCount} days: {certificateExpirationDate}";
                _logger.LogWarning(certificateLifetimeValidationWarning);
            }

            if (certificateValidationResult == CertificateValidationResult.Expired)
            {
                var certificateLifetimeValidationWarning = $"The {certificateDescription} certificate expired and should be regenerated.";
                _logger.LogWarning(certificateLifetimeValidationWarning);
            }
        }
    }
}
