/*
 * Validates bound OAuthClient options. A client id is mandatory, and when the secret is a JWT
 * bearer client assertion, its certificate must be present and must pass the shared certificate
 * validator.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options
{
    internal class OAuthClientValidator : IOptionsValidator<OAuthClient>
    {
        private readonly IOptionsValidator<CertificateDescriptor> _certificateDescriptorValidator;

        public OAuthClientValidator(IOptionsValidator<CertificateDescriptor> certificateDescriptorValidator)
        {
            _certificateDescriptorValidator = certificateDescriptorValidator;
        }

        public void Validate(OAuthClient options)
        {
            if (string.IsNullOrEmpty(options.ClientId))
            {
                throw CreateValidationException(string.Format(
                    CultureInfo.InvariantCulture,
                    $"Error configuring {nameof(OAuthClient)}: '{nameof(OAuthClient.ClientId)}' is absent."));
            }

            // A missing secret, or a secret of any other type, is accepted without checks. Only
            // the jwt-bearer assertion type requires a certificate.
            if (options.Secret != null && options.Secret.Type == "urn:ietf:params:oauth:client-assertion-type:jwt-bearer")
            {
                if (options.Secret.Certificate == null)
                {
                    throw CreateValidationException(string.Format(
                        CultureInfo.InvariantCulture,
                        $"Error configuring {nameof(OAuthClient)}: '{nameof(OAuthClient.Secret)}.{nameof(Secret.Certificate)}' is absent. Check the '{options.ClientId}' client."));
                }

                // Certificate field errors come from the injected validator, so they name
                // CertificateDescriptor rather than OAuthClient.
                _certificateDescriptorValidator.Validate(options.Secret.Certificate);
            }
        }

        private static Exception CreateValidationException(string message) =>
            new OptionsValidationException(nameof(OAuthClient), typeof(OAuthClient), new string[] { message });
    }
}
