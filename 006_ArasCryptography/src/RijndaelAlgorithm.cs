/*
 * Holds one AES key and IV, generated when the type is first initialized and shared by all
 * callers, and encrypts strings with them. The Key and IV properties expose that key material only
 * as RSA-encrypted Base64 made with the embedded public key, so a holder of the matching private
 * key can recover it and decrypt what Encrypt produces.
 */
namespace Aras.Cryptography
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    internal sealed class RijndaelAlgorithm
    {
        private static AesCryptoServiceProvider provider = InitRijndaelAlgorithm();

        internal static string IV
        {
            get { return GetEncryptedData(provider.IV); }
        }

        internal static string Key
        {
            get { return GetEncryptedData(provider.Key); }
        }

        private static string GetEncryptedData(byte[] key)
        {
            using (RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider())
            {
                RSACryptoAlgorithm.InitializeCryptoProvider(rsaProvider);
                // OAEP padding is randomized, so each read of Key or IV returns a different string
                // for the same bytes.
                return Convert.ToBase64String(rsaProvider.Encrypt(key, true));
            }
        }

        private RijndaelAlgorithm()
        {
        }

        private static AesCryptoServiceProvider InitRijndaelAlgorithm()
        {
            provider = new AesCryptoServiceProvider();
            provider.GenerateKey();
            provider.GenerateIV();
            return provider;
        }

        internal static string EncryptToString(string data)
        {
            return Convert.ToBase64String(Encrypt(data));
        }

        internal static byte[] Encrypt(string data)
        {
            byte[] encrypted = null;
            ICryptoTransform encryptionTransform = provider.CreateEncryptor();
            MemoryStream msEncrypt = new MemoryStream();
            try
            {
                CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptionTransform, CryptoStreamMode.Write);
                try
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        // The writer now owns the crypto stream, and disposing the writer writes
                        // the final block; nulling keeps the finally from disposing the stream
                        // again.
                        csEncrypt = null;
                        swEncrypt.Write(data);
                    }

                    encrypted = msEncrypt.ToArray();
                }
                finally
                {
                    msEncrypt = null;
                    csEncrypt?.Dispose();
                }
            }
            finally
            {
                msEncrypt?.Dispose();
            }

            return encrypted;
        }
    }
}
