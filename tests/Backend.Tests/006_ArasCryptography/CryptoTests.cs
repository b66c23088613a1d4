/*
 * Exercises the Aras.Cryptography types through their public calls. It covers how the director
 * drives a builder to a symmetric algorithm and the strict step order the builders keep. It also
 * covers the static RSA and Rijndael helpers, random GUIDs, and loading certificates from files
 * and from a store. Each test makes its own inputs, so no state passes between tests. The
 * certificate test writes into a temporary folder that its finally block always removes.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Aras.Cryptography;
using Aras.Cryptography.Certificates;
using Xunit;

namespace Backend.Tests.Cryptography
{
    public class CryptoTests
    {
        /// <summary>
        /// The director-built algorithm must change the data and give it back exactly. Encrypting
        /// the same data twice must also give identical bytes, so the output does not vary from
        /// call to call.
        /// </summary>
        [Fact]
        public void DirectorBuiltAlgorithm_RoundTrips()
        {
            using (var builder = new SymmetricCryptoAlgorithmBuilder())
            {
                new CryptoAlgorithmDirector().Construct(builder);
                var algorithm = builder.GetAlgorithm();
                // The text is 34 UTF-8 bytes, longer than one block, so the round trip crosses a
                // block boundary and includes padding.
                byte[] data = Encoding.UTF8.GetBytes("secret text, longer than one block");

                byte[] encrypted = algorithm.Encrypt(data);
                Assert.NotEqual(data, encrypted);
                Assert.Equal(data, algorithm.Decrypt(encrypted));
                Assert.Equal(encrypted, algorithm.Encrypt(data));
            }
        }

        [Fact]
        public void ExternalKeyBuilder_EncryptsAsAesCbcWithThatKey()
        {
            // The key holds bytes 0..31 and the IV holds bytes 100..115. Fixed values let the
            // expected ciphertext be computed on its own with the framework's Aes.
            byte[] key = new byte[32], iv = new byte[16];
            for (int i = 0; i < key.Length; i++) key[i] = (byte)i;
            for (int i = 0; i < iv.Length; i++) iv[i] = (byte)(100 + i);
            byte[] data = Encoding.UTF8.GetBytes("hello");

            // Key and IV reach the builder as Base64. The result must equal Aes.EncryptCbc with
            // the same key, IV and default PKCS7 padding, which pins both mode and padding.
            using (var builder = new ExternalKeySymmetricCryptoAlgorithmBuilder(Convert.ToBase64String(key), Convert.ToBase64String(iv)))
            using (var aes = Aes.Create())
            {
                new CryptoAlgorithmDirector().Construct(builder);
                aes.Key = key;
                Assert.Equal(aes.EncryptCbc(data, iv), builder.GetAlgorithm().Encrypt(data));
            }
        }

        /// <summary>
        /// A builder moves strictly from Create to Build to GetAlgorithm. Skipping a step or
        /// repeating one throws InvalidOperationException, and only the Create-then-Build order
        /// yields an algorithm.
        /// </summary>
        [Fact]
        public void Builder_StepsOutOfTurn_AndNullInputs_Throw()
        {
            Assert.Throws<ArgumentNullException>(() => new CryptoAlgorithmDirector().Construct(null));
            // The constructor throws for a null IV even though "a" is not valid Base64, so the
            // null check runs first and Base64 is not parsed yet.
            Assert.Throws<ArgumentNullException>(() => new ExternalKeySymmetricCryptoAlgorithmBuilder("a", null));
            using (var builder = new SymmetricCryptoAlgorithmBuilder())
            {
                // Build before Create is refused.
                Assert.Throws<InvalidOperationException>(() => builder.Build());
                builder.Create();
                Assert.Throws<InvalidOperationException>(() => builder.Create());
                Assert.Throws<InvalidOperationException>(() => builder.GetAlgorithm());
                builder.Build();
                Assert.Throws<InvalidOperationException>(() => builder.Build());
                // Once built, the algorithm rejects null input in both directions.
                Assert.Throws<ArgumentNullException>(() => builder.GetAlgorithm().Encrypt(null));
                Assert.Throws<ArgumentNullException>(() => builder.GetAlgorithm().Decrypt(null));
            }
        }

        [Fact]
        public void ExternalKeyBuilder_NotBase64_ThrowsOnBuild()
        {
            // The key string is not Base64, so the FormatException comes out of Construct, when
            // the build steps decode the values, and not out of the constructor.
            using (var builder = new ExternalKeySymmetricCryptoAlgorithmBuilder("not base64!", "AAAAAAAAAAAAAAAAAAAAAA=="))
            {
                Assert.Throws<FormatException>(() => new CryptoAlgorithmDirector().Construct(builder));
            }
        }

        [Fact]
        public void WithoutEmbeddedPublicKey_SignatureNeverVerifies()
        {
            byte[] data = Encoding.UTF8.GetBytes("licence");
            // VerifyDataSHA1 is given no key, so a SHA-1/PKCS#1 signature made with an unrelated
            // fresh 1024-bit key must be rejected.
            using (var rsa = RSA.Create(1024))
            {
                byte[] signature = rsa.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                Assert.False(RSACryptoAlgorithm.VerifyDataSHA1(signature, data));
            }
            // Encrypt works without a caller-supplied key. Its 128-byte output is the length of a
            // 1024-bit RSA modulus.
            Assert.Equal(128, RSACryptoAlgorithm.Encrypt(data).Length);
        }

        [Fact]
        public void Rijndael_UsesOneProcessKey_AndHandsItOutEncryptedAnew()
        {
            // Encryption with the process key is deterministic, so equal input gives equal Base64.
            // The 9 bytes of "some data" pad to a single 16-byte block.
            string first = RijndaelAlgorithm.EncryptToString("some data");
            Assert.Equal(first, RijndaelAlgorithm.EncryptToString("some data"));
            Assert.Equal(16, Convert.FromBase64String(first).Length);
            // Two reads of Key differ, so the key is encrypted afresh on each read instead of
            // being handed out as stored.
            Assert.NotEqual(RijndaelAlgorithm.Key, RijndaelAlgorithm.Key);
        }

        [Fact]
        public void SecureGuid_IsRandom()
        {
            Assert.NotEqual(SecureGuid.NewGuid(), SecureGuid.NewGuid());
        }

        [Fact]
        public void Certificate_LoadsFromFiles_PasswordFileNeedsPrivateKey()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // A self-signed 2048-bit certificate valid from yesterday to tomorrow is exported
                // twice. The .cer holds only the public part; the .pfx holds the private key and
                // is protected with "pw".
                using (var rsa = RSA.Create(2048))
                using (var cert = new CertificateRequest("CN=test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                {
                    string cer = Path.Combine(dir, "c.cer"), pfx = Path.Combine(dir, "c.pfx");
                    File.WriteAllBytes(cer, cert.Export(X509ContentType.Cert));
                    File.WriteAllBytes(pfx, cert.Export(X509ContentType.Pfx, "pw"));

                    // Loading the .cer without a password gives the same thumbprint. Loading the
                    // .pfx with its password keeps the private key.
                    Assert.Equal(cert.Thumbprint, Certificate.Load(cer).Thumbprint);
                    Assert.True(Certificate.Load(pfx, "pw").HasPrivateKey);
                    // Passing a password for a file that holds no private key throws.
                    Assert.Throws<CryptographicException>(() => Certificate.Load(cer, "pw"));
                }
            }
            finally
            {
                // Recursive delete inside finally removes the folder even when an assertion has
                // failed.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Certificate_StoreSearch_NoMatchReportsNotFound_EvenWhenValidOnly()
        {
            // The thumbprint contains ':' and '-' separators, and the last argument asks for valid
            // certificates only.
            var ex = Assert.Throws<CryptographicException>(() =>
                Certificate.Load(StoreName.My, StoreLocation.CurrentUser, X509FindType.FindByThumbprint, "00:11-22", true));
            Assert.Contains("cannot be found", ex.Message);
            // The message quotes "001122", so separators are stripped before the search. An empty
            // result under the valid-only flag must still read as not found.
            Assert.Contains("\"001122\"", ex.Message);
        }
    }
}
