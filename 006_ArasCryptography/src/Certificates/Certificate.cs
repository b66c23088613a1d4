/*
 * Loads X.509 certificates from a file or from a Windows certificate store. With a password, it
 * tries the machine key set first and retries with the user key set if that throws a
 * CryptographicException. A private helper behind both attempts rejects certificates that have no
 * private key, and it traces each failure before rethrowing. Store lookups strip separators from
 * thumbprints, open the store read-only and require exactly one match.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Aras.Cryptography.Certificates {
	public static class Certificate {
		public static X509Certificate2 Load(string path) {
			var certificate = new X509Certificate2(path);
			return certificate;
		}

		public static X509Certificate2 Load(string path, string password) {
			try {
				// The helper has already traced this failure. Only a CryptographicException leads
				// to the user key set retry; any other exception propagates.
				return Load(path, password, X509KeyStorageFlags.MachineKeySet);
			} catch (CryptographicException) {
				return Load(path, password, X509KeyStorageFlags.UserKeySet);
			}
		}

		public static X509Certificate2 Load(StoreName storeName, StoreLocation storeLocation, X509FindType findType, string findValue, bool validOnly) {
			if (findType == X509FindType.FindByThumbprint) {
				// Separators are removed, so a thumbprint written as AB:CD-EF is searched as
				// ABCDEF.
				findValue = string.Concat(findValue.Split(':', '-'));
			}
			using(var store = new X509Store(storeName, storeLocation)) {
				store.Open(OpenFlags.ReadOnly);
				var certificates = store.Certificates.Find(findType, findValue, validOnly);
				if (certificates.Count == 0) {
					if (validOnly) {
						// Searching again without validity filtering throws the not-found error
						// when no certificate exists at all. The next message is therefore reached
						// only when a match exists but fails validation.
						Load(storeName, storeLocation, findType, findValue, false);
						throw new CryptographicException(
							$"Certificate is found using provided criteria ({findType}=\"{findValue}\") but it is not valid and cannot be used according to the param validOnly={validOnly}");
					} else {
						throw new CryptographicException(
							$"Certificate cannot be found using provided criteria ({findType}=\"{findValue}\") or access to the certificate is denied");
					}
				}
				if (certificates.Count > 1) {
					throw new CryptographicException($"{certificates.Count} certificates are found using provided criteria ({findType}=\"{findValue}\"). There should be only one certificate."); 
				}
				return certificates[0];
			}
		}

		private static X509Certificate2 Load(string path, string password, X509KeyStorageFlags flags) {
			try {
				var certificate = new X509Certificate2(path, password, flags);
				if (certificate.PrivateKey == null) {
					throw new CryptographicException("Private key loading failed");
				}
				return certificate;
			} catch (CryptographicException ex) {
				Trace.TraceError($"Loading '{path}' certificate with flags '{flags}' failed: {ex}");
				throw;
			}
		}
	}
}
