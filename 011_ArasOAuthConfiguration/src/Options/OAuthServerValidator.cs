/*
 * Validates OAuthServer options. The token signing certificate must exist, every client needs an
 * id, and every jwt-bearer assertion secret must carry a certificate; each certificate is then
 * checked by the shared CertificateDescriptorValidator.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options
{
    internal class OAuthServerValidator : IOptionsValidator<OAuthServer>
    {
        private readonly IOptionsValidator<CertificateDescriptor> _certificateDescriptorValidator;

        public OAuthServerValidator(IOptionsValidator<CertificateDescriptor> certificateDescriptorValidator)
        {
            _certificateDescriptorValidator = certificateDescriptorValidator;
        }

        public void Validate(OAuthServer options)
        {
            if (options.TokenSigningCertificate == null)
            {
                throw CreateValidationException(string.Format(
                    CultureInfo.InvariantCulture,
                    $"Error configuring {nameof(OAuthServer)}: '{nameof(OAuthServer.TokenSigningCertificate)}' is absent."));
            }

            // Clients are checked in order and the first failure stops validation. Messages name
            // the client id where one exists, and secrets of other types are not inspected.
            foreach (var client in options.Clients)
            {
                if (string.IsNullOrEmpty(client.ClientId))
                {
                    throw CreateValidationException(string.Format(
                        CultureInfo.InvariantCulture,
                        $"Error configuring {nameof(OAuthServer)}: '{nameof(Client)}.{nameof(Client.ClientId)}' is absent."));
                }

                foreach (var secret in client.Secrets.Where(secret => secret.Type == "urn:ietf:params:oauth:client-assertion-type:jwt-bearer"))
                {
                    if (secret.Certificate == null)
                    {
                        throw CreateValidationException(string.Format(
                            CultureInfo.InvariantCulture,
                            $"Error configuring {nameof(OAuthServer)}: '{nameof(Secret)}.{nameof(Secret.Certificate)}' is absent. " +
                            $"Check the '{client.ClientId}' client registration."));
                    }

                    _certificateDescriptorValidator.Validate(secret.Certificate);
                }
            }

            // The signing certificate is only checked for presence up front and its fields are
            // validated last. As a result, a client error is reported before any signing
            // certificate field error.
            _certificateDescriptorValidator.Validate(options.TokenSigningCertificate);
        }

        private static Exception CreateValidationException(string message) =>
            new OptionsValidationException(nameof(OAuthServer), typeof(OAuthServer), new[] { message });
    }
}
