/*
 * Derives keys of a requested length from input key material with HMAC-SHA256 in two steps.
 * Extract hashes the material using the salt as HMAC key, and Expand chains HMAC blocks over the
 * previous block, the info bytes and a one-byte counter until enough output bytes exist.
 */
using System;
using System.Security.Cryptography;

namespace Aras.Cryptography
{
    internal class HashKeyDerivationFunction : IHashKeyDerivationFunction
    {
        public const int OutputKeyLength = 256 / 8;
        public const int OutputIvLength = 128 / 8;

        public const string ApplicationSpecificInformation = "Innovator";

        public byte[] DeriveKey(byte[] salt, byte[] inputKeyMaterial, byte[] info, int outputLength)
        {
            byte[] pseudoRandomKey = Extract(salt, inputKeyMaterial);
            byte[] outputKeyingMaterial = Expand(pseudoRandomKey, info, outputLength);

            return outputKeyingMaterial;
        }

        private static byte[] Extract(byte[] salt, byte[] inputKeyMaterial)
        {
            return HashMessage(salt, inputKeyMaterial);
        }

        private static byte[] Expand(byte[] pseudoRandomKey, byte[] info, int outputLength)
        {
            byte[] messageK = Array.Empty<byte>();
            byte[] returnValue = new byte[outputLength];

            // Example: for 16 bytes the first 32-byte block fills the output with min(32, 16)
            // bytes and rounds becomes -16, ending the loop; 48 bytes takes two blocks, the second
            // copied at offset 32.
            int rounds = outputLength;
            int counter = 1;

            while (rounds > 0)
            {
                byte[] nextMessage = new byte[messageK.Length + info.Length + 1];
                Array.Copy(messageK, 0, nextMessage, 0, messageK.Length);
                Array.Copy(info, 0, nextMessage, messageK.Length, info.Length);
                nextMessage[nextMessage.Length - 1] = (byte)counter;

                messageK = HashMessage(pseudoRandomKey, nextMessage);
                Array.Copy(messageK, 0, returnValue, outputLength - rounds, Math.Min(messageK.Length, rounds));

                rounds -= messageK.Length;
                counter++;
            }

            return returnValue;
        }

        private static byte[] HashMessage(byte[] key, byte[] message)
        {
            using (var hmac = new HMACSHA256())
            {
                hmac.Key = key;

                return hmac.ComputeHash(message);
            }
        }
    }
}
