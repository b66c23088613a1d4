/*
 * Recovers text that was transformed with the private half of an RSA key pair, using only the
 * public key XML held by CryptoKey.Provider. Callers get an instance from GetCryptoManager, which
 * caches one per id, and then call DecryptWithPublicKey. That method first checks that the
 * CryptoKey assembly version equals the running assembly's version. It then builds a provider from
 * the key XML and, for each '|'-separated Base64 block, raises the block to the public exponent
 * modulo the modulus, strips bytes and decodes UTF-8. The provider is created and disposed on
 * every call, so instances share nothing mutable beyond the read-only key string.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

internal class CryptoManager
{
    /// <summary>
    /// Instances are cached per id for the life of the process. Under a race GetOrAdd may run the
    /// factory more than once, but only one instance is stored and returned for each id.
    /// </summary>
    private static readonly ConcurrentDictionary<string, CryptoManager> ConcurrentDictionary = new ConcurrentDictionary<string, CryptoManager>();

    /// <summary>
    /// Key XML in the RSAKeyValue form that RsaFromXmlString reads; it is set once in the
    /// constructor and never changed.
    /// </summary>
    readonly string _rsaXmlString;

    public static CryptoManager GetCryptoManager()
    {
        return GetCryptoManager(string.Empty);
    }

    /// <summary>
    /// Every id is built from the same key XML, so the id only selects a cache entry; the
    /// parameterless overload uses the empty string.
    /// </summary>
    public static CryptoManager GetCryptoManager(string id)
    {
        CryptoManager enabledCrypto = ConcurrentDictionary
                .GetOrAdd(id, key => new CryptoManager(CryptoKey.Provider.RsaPublicKeyXmlString));
        return enabledCrypto;
    }

    CryptoManager(string rsaXmlString)
    {
        _rsaXmlString = rsaXmlString;
    }

    /// <summary>
    /// Parses RSAKeyValue XML by hand into RSAParameters. Each known child element's text is
    /// Base64-decoded into the matching field and unknown children are ignored; a root with any
    /// other name, compared case-sensitively, throws ArgumentException. Private-key elements are
    /// optional, and a public-only key fills just Modulus and Exponent.
    /// </summary>
    static void RsaFromXmlString(RSACryptoServiceProvider rsa, string xmlString)
    {
        var parameters = new RSAParameters();
        // Both the document and the reader have no resolver, so external entities or DTDs that the
        // XML references are not fetched.
        var xmlDoc = new XmlDocument {XmlResolver = null};
        using (var xmlStream = new StringReader(xmlString))
        {
            using (var xmlReader = XmlReader.Create(xmlStream, new XmlReaderSettings(){ XmlResolver = null}))
            {
                xmlDoc.Load(xmlReader);
            }
        }
        if (xmlDoc.DocumentElement.Name.Equals("RSAKeyValue", StringComparison.Ordinal))
        {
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
        // ImportParameters rejects parameter sets the provider cannot use, and that exception
        // propagates out through GetRsaProvider.
        rsa.ImportParameters(parameters);
    }

    /// <summary>
    /// On success the caller owns the returned provider and must dispose it. On a parse or import
    /// failure the provider is disposed here before the exception is rethrown.
    /// </summary>
    RSACryptoServiceProvider GetRsaProvider()
    {
        var rsa = new RSACryptoServiceProvider();
        try
        {
            RsaFromXmlString(rsa, _rsaXmlString);
        }
        catch
        {
            rsa.Dispose();
            throw;
        }
        return rsa;
    }

    // here is a reversed decryption in sense of encryption should be actually encryption
    internal string DecryptWithPublicKey(string encryptedData)
    {
        // Input is one or more Base64 blocks joined by '|'; empty segments are dropped, so "A||B|"
        // yields two blocks. Each block is decrypted and UTF-8 decoded on its own and the texts
        // are joined in order, so every block must hold whole characters. Null or empty input
        // throws before the version check runs.
        if (string.IsNullOrEmpty(encryptedData)) { throw new ArgumentNullException("encryptedData"); }

        // Runs before any key is loaded, so a mismatched CryptoKey assembly fails with
        // InvalidOperationException even for well-formed input.
        EnsureCorrectVersionOfCryptoKeyAssembly();

        var data = encryptedData.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
        var builder = new StringBuilder();
        using (var rsaProvider = GetRsaProvider())
        {
            foreach (var element in data)
            {
                var array = Convert.FromBase64String(element);
                array = PublicDecryption(rsaProvider, array);
                var text = Encoding.UTF8.GetString(array);
                builder.Append(text);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Compares the full four-part versions of the assembly that defines CryptoKey.Provider and of
    /// the running assembly; any difference, including the revision part, throws.
    /// </summary>
    private static void EnsureCorrectVersionOfCryptoKeyAssembly()
    {
        var cryptoKeyAssembly = typeof(CryptoKey.Provider).Assembly;
        var currentAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        var cryptoKeyAssemblyVersion = cryptoKeyAssembly.GetName().Version;

        // Version check
        if (cryptoKeyAssemblyVersion != currentAssemblyVersion)
        {
            var errorMsg = string.Format(CultureInfo.InvariantCulture, "{0} version ({1}) does not match with the application version ({2})",
                    cryptoKeyAssembly.GetName().Name, cryptoKeyAssemblyVersion, currentAssemblyVersion);
            throw new InvalidOperationException(errorMsg);
        }
    }

    /// <summary>
    /// Computes cipher^e mod n with only the public exponent and modulus, which undoes an operation
    /// done with the private exponent. The cipher bytes are read as a little-endian integer.
    /// </summary>
    private static byte[] PublicDecryption(RSA rsa, byte[] cipherData)
    {
        if (cipherData == null) { throw new ArgumentNullException("cipherData"); }

        var cipherBigInteger = new BigInteger(cipherData);

        // Passing false exports only Modulus and Exponent, which is all the exponentiation needs.
        var parameters = rsa.ExportParameters(false);

        var exponent = GetBig(parameters.Exponent);
        var modulus = GetBig(parameters.Modulus);
        var plaintext = BigInteger.ModPow(cipherBigInteger, exponent, modulus);

        // get byte array
        var plaintextData = plaintext.ToByteArray();
        // ToByteArray gives little-endian bytes, and the last, most significant byte is dropped.
        // Example: 20 bytes become 19 here, RemovePadding leaves 15, and the reverse puts them in
        // big-endian order for UTF-8 decoding.
        int length = plaintextData.Length - 1;
        var plaintretWithoutTrailingByte = new byte[length];
        Array.Copy(plaintextData, plaintretWithoutTrailingByte, length);

        plaintretWithoutTrailingByte = RemovePadding(plaintretWithoutTrailingByte);

        Array.Reverse(plaintretWithoutTrailingByte);
        return plaintretWithoutTrailingByte;
    }

    /// <summary>
    /// RSAParameters hold unsigned big-endian bytes, while BigInteger expects little-endian two's
    /// complement. The copy is therefore reversed and a zero byte is appended as the new most
    /// significant byte to keep the value positive. Example: {0x01,0x00,0x01} becomes
    /// {0x01,0x00,0x01,0x00}, which is 65537.
    /// </summary>
    private static BigInteger GetBig(byte[] data)
    {
        // Cloning keeps the reverse from altering the exported parameter array.
        var subData = (byte[])data.Clone();
        Array.Reverse(subData);
        var padded = new byte[subData.Length + 1];
        Array.Copy(subData, padded, subData.Length);
        return new BigInteger(padded);
    }

    /// <summary>
    /// Keeps the first Length - 4 bytes and drops the last four, which are the most significant
    /// bytes before PublicDecryption reverses the array. Input shorter than four bytes gives a
    /// negative size, and the allocation throws.
    /// </summary>
    private static byte[] RemovePadding(byte[] data)
    {
        var newData = new byte[data.Length - 4];
        Array.Copy(data, newData, newData.Length);
        return newData;
    }
}
