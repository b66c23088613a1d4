/*
 * Encrypts and decrypts strings with AES-256 in CBC mode, using a key and IV derived from the
 * private RSA key held in a named CryptoAPI key container. The constructor opens the existing
 * container, exports its private parameters and runs the exponent D and the prime P through
 * HashKeyDerivationFunction to get a 32-byte key and a 16-byte IV. One encryptor and one decryptor
 * are built from them and kept for the object's lifetime. Encrypt puts four random bytes before
 * the UTF-8 text, encrypts and Base64-encodes; Decrypt reverses this and drops those four bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.Versioning;

namespace Aras.Cryptography
{
    [SupportedOSPlatform("windows")]
    internal class AesCryptoAlgorithm : IAesCryptoAlgorithm
    {
        /// <summary>
        /// Count of random bytes that Encrypt writes before the plaintext and Decrypt strips; both
        /// sides must use the same value or the start of the text is lost or garbled.
        /// </summary>
        internal const int LengthOfDynamicPrefixForEncryption = 4;

        public const string DefaultContainerName = "NetFrameworkConfigurationKey";

        private HashKeyDerivationFunction _keyProvider;
        private ICryptoTransform _aesEncryptor;
        private ICryptoTransform _aesDecryptor;

        public AesCryptoAlgorithm(string keyContainerName, bool useMachineKeyStore = true)
        {
            var cspParameters = new CspParameters { KeyContainerName = keyContainerName, KeyNumber = 1, ProviderType = 1 };

            if (useMachineKeyStore)
            {
                cspParameters.Flags |= CspProviderFlags.UseMachineKeyStore;
            }

            // With this flag the provider only opens a container that already exists and throws a
            // CryptographicException when it is missing, so no new key is created whose derived
            // AES key could not decrypt earlier values.
            cspParameters.Flags |= CspProviderFlags.UseExistingKey;

            // The provider is needed only while Initialize runs; the transforms built there keep
            // the derived key after it is disposed.
            using (var cryptoProvider = new RSACryptoServiceProvider(cspParameters))
            {
                Initialize(cryptoProvider);
            }
        }

        private void Initialize(RSACryptoServiceProvider cryptoProvider)
        {
            _keyProvider = new HashKeyDerivationFunction();

            // Exporting with true needs the private key to be exportable; since D and P are
            // private values, the same container always yields the same AES key and IV.
            RSAParameters privateKey = cryptoProvider.ExportParameters(true);

            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(privateKey.D, 256 / 8);
                aes.IV = DeriveKey(privateKey.P, 128 / 8);
                aes.Mode = CipherMode.CBC;

                _aesEncryptor = aes.CreateEncryptor();
                _aesDecryptor = aes.CreateDecryptor();
            }
        }

        private byte[] DeriveKey(byte[] keyMaterial, int outputKeyLength)
        {
            return _keyProvider.DeriveKey(Array.Empty<byte>(), keyMaterial, Encoding.UTF8.GetBytes(HashKeyDerivationFunction.ApplicationSpecificInformation), outputKeyLength);
        }

        private static byte[] GenerateRandomPrefix(int prefixLength)
        {
            byte[] random = new byte[prefixLength];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }

            return random;
        }

        public string Encrypt(string input)
        {
            byte[] encrypted;

            byte[] randomPrefix = GenerateRandomPrefix(LengthOfDynamicPrefixForEncryption);

            byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, _aesEncryptor, CryptoStreamMode.Write))
                {
                    // Example: input "abc" gives 4 + 3 = 7 bytes, padded to one 16-byte block,
                    // which Base64 encodes as 24 characters.
                    csEncrypt.Write(randomPrefix, 0, LengthOfDynamicPrefixForEncryption);
                    csEncrypt.Write(inputBytes, 0, inputBytes.Length);
                    csEncrypt.FlushFinalBlock();
                }

                // ToArray runs after the CryptoStream has closed the MemoryStream, which
                // MemoryStream allows, and it has to come after FlushFinalBlock because that call
                // writes the last padded block.
                encrypted = msEncrypt.ToArray();
            }

            return Convert.ToBase64String(encrypted);
        }

        public string Decrypt(string input)
        {
            string result;

            byte[] inputBytes = Convert.FromBase64String(input);

            using (MemoryStream msDecrypt = new MemoryStream())
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, _aesDecryptor, CryptoStreamMode.Write))
                {
                    csDecrypt.Write(inputBytes, 0, inputBytes.Length);
                    // Throws a CryptographicException when the final padding is invalid, for
                    // example when another key encrypted the value; bad Base64 has already thrown
                    // a FormatException.
                    csDecrypt.FlushFinalBlock();
                }

                // Removes the random prefix that Encrypt added, leaving only the original UTF-8
                // bytes.
                result = Encoding.UTF8.GetString(msDecrypt.ToArray().Skip(LengthOfDynamicPrefixForEncryption).ToArray());
            }

            return result;
        }
    }
}
