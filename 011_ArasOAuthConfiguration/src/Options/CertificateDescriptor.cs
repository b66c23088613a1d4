using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Aras.Cryptography;
using Aras.Cryptography.Certificates;

namespace Aras.OAuth.Configuration.Options
{
    internal static class CertificateDescriptorExtensions
    {
        /// <summary>
        /// Loads the described certificate. The descriptor is expected to have passed
        /// CertificateDescriptorValidator, because store fields are read through .Value.
        /// </summary>
        public static X509Certificate2 LoadCertificate(this CertificateDescriptor certificateDescriptor)
        {
            // A SourceType outside File and CertificateStore throws NotSupportedException.
            switch (certificateDescriptor.SourceType)
            {
                case CertificateSourceType.File:
                    // A null or empty password loads the file without a password.
                    if (string.IsNullOrEmpty(certificateDescriptor.Password))
                    {
                        return Certificate.Load(certificateDescriptor.FilePath);
                    }
                    else
                    {
                        // The password is decrypted only on Windows. On other platforms it is used
                        // as written in configuration.
                        string decryptedPassword = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ?
                            ConfigDecryption.Decrypt(certificateDescriptor.Password) :
                            certificateDescriptor.Password;
                        return Certificate.Load(certificateDescriptor.FilePath, decryptedPassword);
                    }

                case CertificateSourceType.CertificateStore:
                    return Certificate.Load(
                        certificateDescriptor.StoreName.Value,
                        certificateDescriptor.StoreLocation.Value,
                        certificateDescriptor.FindType.Value,
                        certificateDescriptor.FindValue,
                        certificateDescriptor.ValidOnly);

                default: throw new System.NotSupportedException($"{certificateDescriptor.SourceType} value for " +
                    $"{nameof(CertificateDescriptor)}.{nameof(CertificateDescriptor.SourceType)} property is not supported.");
            }
        }
    }

    /// <summary>
    /// Represents options to select a certificate from the certificate store, a location or a file.
    /// </summary>
    internal class CertificateDescriptor
    {
        /// <summary>
        /// A type of the source to load the certificate.
        /// </summary>
        public CertificateSourceType SourceType { get; set; }

        /// <summary>
        /// A relative or absolute path to a certificate file (.pfx or cer) to be loaded.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.File"/>.
        /// </summary>
        public string FilePath { get; set; }
        
        /// <summary>
        /// A password number required to access an X.509 certificate data.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.File"/>.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The name of the X.509 certificate store to load the certificate from.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.CertificateStore"/>.
        /// </summary>
        public StoreName? StoreName { get; set; }

        /// <summary>
        /// The location of the X.509 certificate store to load the certificate from.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.CertificateStore"/>.
        /// </summary>
        public StoreLocation? StoreLocation { get; set; }

        /// <summary>
        /// One of the <see cref="X509FindType"/> specifying how to search for a certificate.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.CertificateStore"/>.
        /// </summary>
        public X509FindType? FindType { get; set; }

        /// <summary>
        /// The search data that is compatible with the <see cref="FindType"/> property.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.CertificateStore"/>.
        /// </summary>
        public string FindValue { get; set; }

        /// <summary>
        /// A flag that specifies whether to return only valid certificates
        /// or all certificates but set <paramref name="validOnly" />
        /// to <see langword="true" /> to return valid certificates,
        /// or <see langword="false" /> to return valid and invalid certificates.
        /// This property is used if the <see cref="SourceType"/> is set to <see cref="CertificateSourceType.CertificateStore"/>.
        /// </summary>
        public bool ValidOnly { get; set; } = true;
    }
}
