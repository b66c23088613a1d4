/*
 * Loads the data-protection certificate described in configuration after checking that a file path
 * and a password are set. On Windows the password goes through ConfigDecryption.Decrypt, which
 * decrypts values in its envelope and returns plain-text passwords unchanged; on other platforms
 * the password is used as written. The certificate is then loaded with the machine-then-user key
 * set fallback.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Aras.Cryptography;
using Aras.Cryptography.Certificates;

namespace Aras.Plugins.DataProtectionKeysFileSystemStorage.Extensions
{
    internal static class CertificateDescriptorExtensions
    {
        internal static X509Certificate2 Load(this CertificateDescriptor certificateDescriptor)
        {
            if (string.IsNullOrWhiteSpace(certificateDescriptor.FilePath))
            {
                throw new ArgumentException($"{nameof(certificateDescriptor.FilePath)} property cannot be null or white-space.");
            }

            if (string.IsNullOrEmpty(certificateDescriptor.Password))
            {
                throw new ArgumentException($"{nameof(certificateDescriptor.Password)} property cannot be null or empty.");
            }

            string decryptedPassword = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                // Encrypted password (windows-only)
                ? ConfigDecryption.Decrypt(certificateDescriptor.Password)

                // Plain text password
                : certificateDescriptor.Password;

            var certificate = Certificate.Load(certificateDescriptor.FilePath, decryptedPassword);
            return certificate;
        }
    }
}
