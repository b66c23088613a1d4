/*
 * Wraps a SymmetricAlgorithm whose Key and IV are already set and runs each byte array through it
 * in one pass. Encrypt and Decrypt each build a transform from the current Key and IV and hand it
 * to one shared helper, which streams the whole buffer through and returns the result.
 */
namespace Aras.Cryptography
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    internal class SymmetricCryptoAlgorithm : ICryptoAlgorithm
    {
        private readonly SymmetricAlgorithm symmetricAlgorithm;

        internal SymmetricCryptoAlgorithm(SymmetricAlgorithm algorithm)
        {
            symmetricAlgorithm = algorithm ?? throw new ArgumentNullException(nameof(algorithm));
        }

        public byte[] Decrypt(byte[] inputBuffer)
        {
            if (inputBuffer == default)
            {
                throw new ArgumentNullException(nameof(inputBuffer));
            }

            using (ICryptoTransform cryptoTransform = symmetricAlgorithm.CreateDecryptor(symmetricAlgorithm.Key, symmetricAlgorithm.IV))
            {
                return PerformCryptography(cryptoTransform, inputBuffer);
            }
        }

        public byte[] Encrypt(byte[] inputBuffer)
        {
            if (inputBuffer == default)
            {
                throw new ArgumentNullException(nameof(inputBuffer));
            }

            using (ICryptoTransform cryptoTransform = symmetricAlgorithm.CreateEncryptor(symmetricAlgorithm.Key, symmetricAlgorithm.IV))
            {
                return PerformCryptography(cryptoTransform, inputBuffer);
            }
        }

        private static byte[] PerformCryptography(ICryptoTransform cryptoTransform, byte[] data)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(data, 0, data.Length);
                    // Flushing writes the final padded block; without it the last bytes would be
                    // missing from the array read next. For AES with default padding, 20 input
                    // bytes give 32 output bytes, and empty input still gives one 16-byte block.
                    cryptoStream.FlushFinalBlock();

                    return memoryStream.ToArray();
                }
            }
        }
    }
}
