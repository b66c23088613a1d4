/*
 * Loads an RSA public key from an embedded XML resource holding serialized RSAParameters, then
 * uses it to verify SHA-1 signatures and to encrypt data. Every public method creates a fresh
 * provider, imports the key into it and disposes it afterwards, so no RSA state is kept between
 * calls; only the serializer sits in a static field.
 */
namespace Aras.Cryptography
{
    using System.IO;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Xml;
    using System.Xml.Serialization;

    internal class RSACryptoAlgorithm
    {
        private static XmlSerializer _deserializerRsaParameters;

        private RSACryptoAlgorithm()
        {
        }

        private static void InitializeByPublicKey(RSACryptoServiceProvider provider)
        {
            _deserializerRsaParameters = new XmlSerializer(typeof(RSAParameters));

            using (Stream dataStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Aras.Cryptography.public_key"))
            {
                // If the resource is absent, nothing is imported and the provider keeps the key it
                // was constructed with.
                if (dataStream == null)
                {
                    return;
                }

                using (XmlReader dataStreamReader = XmlReader.Create(dataStream))
                {
                    RSAParameters keyInfo = (RSAParameters)_deserializerRsaParameters.Deserialize(dataStreamReader);
                    provider.ImportParameters(keyInfo);
                }

            }
        }

        internal static void InitializeCryptoProvider(RSACryptoServiceProvider provider)
        {
            InitializeByPublicKey(provider);
        }

        internal static bool VerifyDataSHA1(byte[] signature, byte[] data)
        {
            using (SHA1CryptoServiceProvider hashAlgorithm = new SHA1CryptoServiceProvider())
            {
                using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
                {
                    InitializeCryptoProvider(provider);
                    // Hashes data with SHA-1 and returns false, rather than throwing, when the
                    // signature does not match.
                    return provider.VerifyData(data, hashAlgorithm, signature);
                }
            }
        }

        internal static byte[] Encrypt(byte[] data)
        {
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
            {
                InitializeCryptoProvider(provider);
                return provider.Encrypt(data, true);
            }
        }
    }
}
