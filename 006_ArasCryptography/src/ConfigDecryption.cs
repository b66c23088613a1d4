/*
 * Converts strings to and from a text envelope that records which key container and key store
 * encrypted them, so a config value carries what is needed to decrypt it. Encrypt runs
 * AesCryptoAlgorithm for the chosen container and joins marker, container name, store letter and
 * Base64 ciphertext with '#'. Decrypt parses that envelope, rebuilds the same algorithm and
 * decrypts, and returns any string not in that form unchanged.
 */
using System;
using System.Globalization;
using System.Runtime.Versioning;

namespace Aras.Cryptography
{
    [SupportedOSPlatform("windows")]
    internal static class ConfigDecryption
    {
        internal const string IdentifierOfEncryptedStringByAesAlgorithm = "###2#";

        internal const string MachineKeyStorageIdentifier = "m";
        internal const string UserKeyStorageIdentifier = "u";

        public static string Decrypt(string content)
        {
            // Starting from the input means plain, unencrypted values pass through as they are.
            string decryptedContent = content;

            var cryptoStringData = CryptoStringData.Deserialize(content);
            if (cryptoStringData != null)
            {
                // Any storage identifier other than exactly "m" selects the user key store.
                var aesCryptoAlgorithm = new AesCryptoAlgorithm(cryptoStringData.KeyContainerName, cryptoStringData.KeyStorageIdentifier.Equals(MachineKeyStorageIdentifier, StringComparison.Ordinal));
                decryptedContent = aesCryptoAlgorithm.Decrypt(cryptoStringData.EncryptedValue);
            }

            return decryptedContent;
        }

        public static string Encrypt(string content)
        {
            // Uses the default container in the machine key store.
            return Encrypt(content, AesCryptoAlgorithm.DefaultContainerName, true);
        }

        public static string Encrypt(string content, string keyContainerName, bool useMachineKeyStore)
        {
            string keyStorageIdentifier = useMachineKeyStore ? MachineKeyStorageIdentifier : UserKeyStorageIdentifier;

            var aesCryptoAlgorithm = new AesCryptoAlgorithm(keyContainerName, useMachineKeyStore);
            string encryptedValue = aesCryptoAlgorithm.Encrypt(content);

            var cryptoStringData = new CryptoStringData(IdentifierOfEncryptedStringByAesAlgorithm, keyContainerName, keyStorageIdentifier, encryptedValue);
            return cryptoStringData.Serialize();
        }

        internal class CryptoStringData
        {
            public string Identifier { get; }

            public string KeyContainerName { get; }

            public string KeyStorageIdentifier { get; }

            public string EncryptedValue { get; }

            internal CryptoStringData(string identifierOfEncryptedString, string keyContainerName, string keyStorageIdentifier, string encryptedValue)
            {
                Identifier = identifierOfEncryptedString;
                KeyContainerName = keyContainerName;
                KeyStorageIdentifier = keyStorageIdentifier;
                EncryptedValue = encryptedValue;
            }

            internal string Serialize()
            {
                // The marker already ends in '#', so the output reads marker, name, '#', store
                // letter, '#', ciphertext.
                return string.Format(
                    CultureInfo.InvariantCulture, "{0}{1}#{2}#{3}", Identifier, KeyContainerName, KeyStorageIdentifier, EncryptedValue);
            }

            internal static CryptoStringData Deserialize(string data)
            {
                CryptoStringData result = null;

                if (!string.IsNullOrWhiteSpace(data) && data.StartsWith(IdentifierOfEncryptedStringByAesAlgorithm, StringComparison.Ordinal))
                {
                    // Example: "###2#MyKeys#m#QUJD" splits into "", "", "", "2", "MyKeys", "m",
                    // "QUJD"; the limit of seven keeps any later '#' inside the last part, and a
                    // container name must not contain '#' or the fields shift.
                    string[] parts = data.Split(new[] { '#' }, 7);

                    // Part three re-checks the digit from the marker; input with fewer parts
                    // yields null, which Decrypt treats as plain text.
                    if (parts.Length == 7 && parts[3].Equals("2", StringComparison.Ordinal))
                    {
                        string keyContainerName = parts[4];
                        string keyStorageIdentifier = parts[5];
                        string encryptedValue = parts[6];

                        result = new CryptoStringData(IdentifierOfEncryptedStringByAesAlgorithm, keyContainerName, keyStorageIdentifier, encryptedValue);
                    }
                }

                return result;
            }
        }
    }
}
