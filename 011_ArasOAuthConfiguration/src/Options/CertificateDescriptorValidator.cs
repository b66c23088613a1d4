/*
 * Checks that a CertificateDescriptor holds every field its source type needs before anything
 * tries to load it, and throws OptionsValidationException on the first gap it finds.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Options;

namespace Aras.OAuth.Configuration.Options
{
    internal class CertificateDescriptorValidator : IOptionsValidator<CertificateDescriptor>
    {
        public void Validate(CertificateDescriptor certificateDescriptor)
        {
            // For a store source, the four lookup fields are checked in the order StoreName,
            // StoreLocation, FindType, FindValue, so only the first missing one is reported. An
            // empty FindValue counts as missing.
            if (certificateDescriptor.SourceType == CertificateSourceType.CertificateStore)
            {
                if (!certificateDescriptor.StoreName.HasValue)
                {
                    throw CreateValidationException(string.Format(
                        CultureInfo.InvariantCulture,
                        $"Error configuring certificate from Certificate Store: '{nameof(CertificateDescriptor.StoreName)}' is absent."));
                }

                if (!certificateDescriptor.StoreLocation.HasValue)
                {
                    throw CreateValidationException(string.Format(
                        CultureInfo.InvariantCulture,
                        $"Error configuring certificate from Certificate Store: '{nameof(CertificateDescriptor.StoreLocation)}' is absent."));
                }

                if (!certificateDescriptor.FindType.HasValue)
                {
                    throw CreateValidationException(string.Format(
                        CultureInfo.InvariantCulture,
                        $"Error configuring certificate from Certificate Store: '{nameof(CertificateDescriptor.FindType)}' is absent."));
                }

                if (string.IsNullOrEmpty(certificateDescriptor.FindValue))
                {
                    throw CreateValidationException(string.Format(
                        CultureInfo.InvariantCulture,
                        $"Error configuring certificate from Certificate Store: '{nameof(CertificateDescriptor.FindValue)}' is absent."));
                }
            }

            // A file source needs only FilePath, and Password is optional. Any SourceType other
            // than File or CertificateStore passes with no checks.
            if (certificateDescriptor.SourceType == CertificateSourceType.File &&
                string.IsNullOrEmpty(certificateDescriptor.FilePath))
            {
                throw CreateValidationException($"Error configuring certificate from file: '{nameof(CertificateDescriptor.FilePath)}' is absent.");
            }
        }

        /// <summary>
        /// The exception carries the descriptor type's name as the options name, so the failure
        /// names CertificateDescriptor rather than the options type that contains it.
        /// </summary>
        private static Exception CreateValidationException(string message) =>
            new OptionsValidationException(nameof(CertificateDescriptor), typeof(CertificateDescriptor), new[] { message });
    }
}
