/*
 * Two string constants naming the MD5 and SHA256 hash algorithms.
 */
namespace Aras.Server.Core
{
    internal static class HashAlgorithmName
    {
        internal const string Md5 = "MD5";
        internal const string Sha256 = "SHA256";
    }
}
