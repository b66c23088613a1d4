/*
 * Extension methods on X509Certificate2. One decrypts a base64 ciphertext with the certificate's
 * private key. The other exports the public key as base64 DER text. GetPublicKeyPem builds the DER
 * by hand: WrapAsBitString and BuildSimpleDerSequence each prepend a tag and a length from
 * EncodeDerLength. They nest as an outer sequence that holds an algorithm sequence and a bit
 * string.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Aras.OAuth.Server
{
    internal static class X509Certificate2Extensions
    {
        internal static string DecryptWithPrivateKey(this X509Certificate2 cert, string encryptedValue)
        {
            // This check sits outside the try, so its message reaches the caller unwrapped.
            if (!cert.HasPrivateKey)
                throw new System.Security.Cryptography.CryptographicException("Certificate provided doesn't contain a private key");

            try
            {
                // GetRSAPrivateKey returns null for a non-RSA key, and that failure is caught and
                // wrapped like bad base64, a wrong key or bad padding. The plaintext bytes are
                // read as UTF-8.
                var rsa = cert.GetRSAPrivateKey();
                var bytes = rsa.Decrypt(Convert.FromBase64String(encryptedValue), System.Security.Cryptography.RSAEncryptionPadding.Pkcs1);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (Exception ex)
            {
                throw new System.Security.Cryptography.CryptographicException("Cannot decrypt value.", ex);
            }
        }

        internal static string GetPublicKeyPem(this X509Certificate2 cert)
        {
            byte[] algId;
            string keyAlg = cert.GetKeyAlgorithm();
            // Only this one key algorithm OID is accepted; any other throws NotSupportedException.
            if (keyAlg == "1.2.840.113549.1.1.1")
            {
                algId = new byte[] { 0x06, 0x09, 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x0d, 0x01, 0x01, 0x01 };
            }
            else
            {
                throw new NotSupportedException($"Does not support OID '{cert.GetKeyAlgorithm()}' key algorithm");
            }

            var algParams = cert.GetKeyAlgorithmParameters();
            var bitString = WrapAsBitString(cert.GetPublicKey());
            var algConcat = BuildSimpleDerSequence(algId, algParams);
            var completeDerConcat = BuildSimpleDerSequence(algConcat, bitString);
            // InsertLineBreaks breaks the base64 text every 76 characters.
            return Convert.ToBase64String(completeDerConcat, Base64FormattingOptions.InsertLineBreaks);
        }

        /// <summary>
        /// The result is one tag byte, the encoded total length, then each value in order. Example:
        /// values of 13 and 2 bytes give length 15, encoded in one byte, so 17 bytes in all.
        /// </summary>
        private static byte[] BuildSimpleDerSequence(params byte[][] values)
        {
            int valuesLength = values.Sum(v => v.Length);
            byte[] sequenceLength = EncodeDerLength(valuesLength);

            int offset = 1;
            var result = new byte[valuesLength + sequenceLength.Length + 1];
            result[0] = 0x30;
            Buffer.BlockCopy(sequenceLength, 0, result, offset, sequenceLength.Length);
            offset += sequenceLength.Length;

            foreach (var value in values)
            {
                Buffer.BlockCopy(value, 0, result, offset, value.Length);
                offset += value.Length;
            }

            return result;
        }

        private static byte[] WrapAsBitString(byte[] value)
        {
            // The length counts one extra byte for the leading 0x00 unused-bits octet. Example: a
            // 270-byte key gives length 271, encoded as {0x82, 0x01, 0x0F}, so the result is 270 +
            // 3 + 2 = 275 bytes.
            byte[] encodedValueLength = EncodeDerLength(value.Length + 1);

            var result = new byte[value.Length + encodedValueLength.Length + 2];
            result[0] = 0x03;
            Buffer.BlockCopy(encodedValueLength, 0, result, 1, encodedValueLength.Length);
            result[encodedValueLength.Length + 1] = 0x00;
            Buffer.BlockCopy(value, 0, result, encodedValueLength.Length + 2, value.Length);

            return result;
        }

        /// <summary>
        /// Up to 127 uses the single-byte short form. Longer lengths give a 0x80-plus-count prefix
        /// followed by big-endian bytes. For example, 200 gives {0x81, 0xC8} and 300 gives {0x82,
        /// 0x01, 0x2C}.
        /// </summary>
        private static byte[] EncodeDerLength(int length)
        {
            if (length <= 0x7F)
                return new[] { (byte)length };

            if (length <= 0xFF)
                return new[] { (byte)0x81, (byte)length };

            if (length <= 0xFFFF)
                return new[] { (byte)0x82, (byte)(length >> 8), (byte)length };

            if (length <= 0xFFFFFF)
                return new[] { (byte)0x83, (byte)(length >> 16), (byte)(length >> 8), (byte)length };

            return new[] { (byte)0x84, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length };
        }
    }
}
