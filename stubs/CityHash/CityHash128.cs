// Stand-in for a CityHash 128-bit library (not served by NuGet): a deterministic 128-bit
// non-cryptographic digest, handed on to System.IO.Hashing's XxHash128. Its values are not
// CityHash values; only the size and determinism that the callers rely on are kept.
using System.IO.Hashing;

namespace CityHash
{
    public static class CityHash128
    {
        public static byte[] ComputeHash(byte[] data)
        {
            return XxHash128.Hash(data);
        }
    }
}
