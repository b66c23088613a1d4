/*
 * Recovers plain text from '|'-separated, Base64-encoded RSA blocks using only the public key
 * embedded in the CryptoKey assembly's Provider. Instances are cached per id; each one parses the
 * key XML into a fresh RSACryptoServiceProvider for every decryption call. Each block is raised to
 * the public exponent modulo the modulus with BigInteger, then trimmed and reversed into bytes.
 * Decryption first requires the CryptoKey assembly version to equal the executing assembly's
 * version.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using CryptoKey;

internal class CryptoManager
{
    /// <summary>
    /// Instances shared across threads, keyed by id; every entry is built from the same Provider
    /// key regardless of id.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CryptoManager> ConcurrentDictionary = new ConcurrentDictionary<string, CryptoManager>();
    private readonly string _rsaXmlString;

    public static CryptoManager GetCryptoManager()
    {
        return GetCryptoManager(string.Empty);
    }

    public static CryptoManager GetCryptoManager(string id)
    {
        // GetOrAdd may run the factory more than once under contention, but only one instance per
        // id is kept and returned.
        return ConcurrentDictionary.GetOrAdd(id, key => new CryptoManager(Provider.RsaPublicKeyXmlString));
    }

    private CryptoManager(string rsaXmlString)
    {
        _rsaXmlString = rsaXmlString;
    }

    private static void RsaFromXmlString(RSACryptoServiceProvider rsa, string xmlString)
    {
        RSAParameters parameters = default(RSAParameters);
        // Resolvers are nulled on both the document and the reader, so external entities in the
        // key XML are not resolved.
        var xmlDoc = new System.Xml.XmlDocument {XmlResolver = null};

        using (var stringReader = new StringReader(xmlString))
        {
            using (var reader = XmlReader.Create(stringReader, new XmlReaderSettings {XmlResolver = null}))
            {
                xmlDoc.Load(reader);
            }
        }

        if (xmlDoc.DocumentElement.Name.Equals("RSAKeyValue", StringComparison.Ordinal))
        {
            // Unrecognised child elements are ignored, and absent ones leave their RSAParameters
            // field null.
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                switch (node.Name)
                {
                    case "Modulus": parameters.Modulus = Convert.FromBase64String(node.InnerText); break;
                    case "Exponent": parameters.Exponent = Convert.FromBase64String(node.InnerText); break;
                    case "P": parameters.P = Convert.FromBase64String(node.InnerText); break;
                    case "Q": parameters.Q = Convert.FromBase64String(node.InnerText); break;
                    case "DP": parameters.DP = Convert.FromBase64String(node.InnerText); break;
                    case "DQ": parameters.DQ = Convert.FromBase64String(node.InnerText); break;
                    case "InverseQ": parameters.InverseQ = Convert.FromBase64String(node.InnerText); break;
                    case "D": parameters.D = Convert.FromBase64String(node.InnerText); break;
                }
            }
        }
        else
        {
            throw new ArgumentException("Invalid XML RSA key.");
        }

        rsa.ImportParameters(parameters);
    }

    /// <summary>
    /// The caller owns and must dispose the returned provider.
    /// </summary>
    private RSACryptoServiceProvider GetRsaProvider()
    {
        var rsa = new RSACryptoServiceProvider();

        try
        {
            RsaFromXmlString(rsa, _rsaXmlString);
        }
        catch
        {
            // Disposes the provider before rethrowing, so a bad key does not leave it undisposed.
            rsa.Dispose();

            throw;
        }

        return rsa;
    }

    internal string DecryptWithPublicKey(string encryptedData)
    {
        // Both null and empty input throw ArgumentNullException rather than returning an empty
        // string.
        if (string.IsNullOrEmpty(encryptedData))
        {
            throw new ArgumentNullException("encryptedData");
        }

        EnsureCorrectVersionOfCryptoKeyAssembly();

        // Empty segments are dropped, so "A||B" yields the same result as "A|B": decrypt(A)
        // followed by decrypt(B), each decoded as UTF-8.
        var encryptedArr = encryptedData.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        var encryptedDataAggregator = new StringBuilder();
        using (var rsaProvider = GetRsaProvider())
        {
            foreach (var encData in encryptedArr)
            {
                byte[] decryptedArr = Convert.FromBase64String(encData);
                decryptedArr = PublicDecryption(rsaProvider, decryptedArr);
                string decryptedData = Encoding.UTF8.GetString(decryptedArr);
                encryptedDataAggregator.Append(decryptedData);
            }
        }

        return encryptedDataAggregator.ToString();
    }

    private static void EnsureCorrectVersionOfCryptoKeyAssembly()
    {
        Assembly assembliesInfo = typeof(Provider).Assembly;
        Version vRunning = Assembly.GetExecutingAssembly().GetName().Version;
        Version vCryptoKeyAssembly = assembliesInfo.GetName().Version;
        if (vCryptoKeyAssembly != vRunning)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} version ({1}) does not match with the application version ({2})", assembliesInfo.GetName().Name, vCryptoKeyAssembly, vRunning));
        }
    }

    private static byte[] PublicDecryption(RSA rsa, byte[] cipherData)
    {
        if (cipherData == null)
        {
            throw new ArgumentNullException("cipherData");
        }

        // The block bytes are read as little-endian two's complement without reversal, unlike the
        // key parts passed through GetBig.
        var vCipherData = new BigInteger(cipherData);
        RSAParameters publicKeyBytes = rsa.ExportParameters(false);

        var bExp = GetBig(publicKeyBytes.Exponent);
        var bMod = GetBig(publicKeyBytes.Modulus);
        var bPlain = BigInteger.ModPow(vCipherData, bExp, bMod);
        // ToByteArray is little-endian, so dropping the final element discards the most
        // significant byte before padding removal.
        var plainArr = bPlain.ToByteArray();
        var modLength = plainArr.Length - 1;
        var plainArr2 = new byte[modLength];
        Array.Copy(plainArr, plainArr2, plainArr2.Length);
        plainArr2 = RemovePadding(plainArr2);
        // Reversal turns the remaining little-endian bytes into the order the text was encoded in.
        Array.Reverse(plainArr2);
        return plainArr2;
    }

    private static BigInteger GetBig(byte[] data)
    {
        var tmpData = (byte[])data.Clone();
        // RSAParameters hold big-endian bytes; reversing gives BigInteger's little-endian order,
        // and the extra zero byte at the end keeps the value positive.
        Array.Reverse(tmpData);
        var val = new byte[tmpData.Length + 1];
        Array.Copy(tmpData, val, tmpData.Length);
        return new BigInteger(val);
    }

    private static byte[] RemovePadding(byte[] data)
    {
        // Drops the last four bytes; input shorter than four bytes makes the array length negative
        // and throws.
        var plainArr2 = new byte[data.Length - 4];
        Array.Copy(data, plainArr2, plainArr2.Length);

        return plainArr2;
    }
}
