/*
 * Loads X.509 certificates from a file or from a certificate store. The password overload tries
 * the machine key set first and falls back to the user key set, while the private helper rejects
 * files that yield neither an RSA nor a DSA private key and logs each failure before rethrowing.
 * The store overload requires exactly one match for the search criteria.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Aras.Cryptography.Certificates
{
    internal static class Certificate
    {
        internal static X509Certificate2 Load(string path)
        {
            var certificate = new X509Certificate2(path);
            return certificate;
        }

        internal static X509Certificate2 Load(string path, string password)
        {
            try
            {
                return Load(path, password, X509KeyStorageFlags.MachineKeySet);
            }
            catch (CryptographicException)
            {
                // A failed machine-key attempt has already been traced by the helper, so an error
                // in the log does not by itself mean loading failed.
                return Load(path, password, X509KeyStorageFlags.UserKeySet);
            }
        }

        internal static X509Certificate2 Load(StoreName storeName, StoreLocation storeLocation, X509FindType findType, string findValue, bool validOnly)
        {
            if (findType == X509FindType.FindByThumbprint)
            {
                // Example: "AB:CD-EF" becomes "ABCDEF", so thumbprints copied with separators
                // still match.
                findValue = string.Concat(findValue.Split(':', '-'));
            }

            using (var x509Store = new X509Store(storeName, storeLocation))
            {
                x509Store.Open(OpenFlags.ReadOnly);

                var certificateCollection = x509Store.Certificates.Find(findType, findValue, validOnly);
                if (certificateCollection.Count == 0)
                {
                    if (validOnly)
                    {
                        // This probe throws its own not-found exception when nothing matches at
                        // all, so the message below is reached only when a match exists but fails
                        // validation.
                        Load(storeName, storeLocation, findType, findValue, false);
                        throw new CryptographicException($@"Certificate is found using provided criteria ({findType}=""{findValue}"") but it is not valid and cannot be used according to the param validOnly={validOnly}");
                    }
                    else
                        throw new CryptographicException($@"Certificate cannot be found using provided criteria ({findType}=""{findValue}"") or access to the certificate is denied");
                }

                // More than one match is rejected instead of picking one arbitrarily.
                if (certificateCollection.Count > 1)
                    throw new CryptographicException($@"{certificateCollection.Count} certificates are found using provided criteria ({findType}=""{findValue}""). There should be only one certificate.");

                return certificateCollection[0];
            }
        }

        private static X509Certificate2 Load(string path, string password, X509KeyStorageFlags flags)
        {
            try
            {
                var certificate = new X509Certificate2(path, password, flags);

                // Confirms the password unlocked a usable private key, not only that the file
                // parsed.
                if (certificate.GetRSAPrivateKey() == null && certificate.GetDSAPrivateKey() == null)
                    throw new CryptographicException("Private key loading failed");

                return certificate;
            }
            catch (CryptographicException exception)
            {
                Trace.TraceError("Loading '{0}' certificate with flags '{1}' failed: {2}", path, flags, exception);
                throw;
            }
        }
    }
}
