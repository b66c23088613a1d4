/*
 * Checks the hash helpers against fixed known vectors and against the framework's own SHA-256. It
 * also checks how digests turn into text: byte order, letter case, and the encoding applied to
 * input strings. Abc is the ASCII bytes of "abc", shared read-only by the tests.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Aras.Cryptography;
using Aras.Cryptography.Hashes;
using Xunit;

namespace Backend.Tests.Cryptography
{
    public class HashTests
    {
        private static readonly byte[] Abc = Encoding.ASCII.GetBytes("abc");

        [Fact]
        public void XxHashAlgorithms_GiveKnownVectorsLittleEndian()
        {
            var provider = new HashAlgorithmProvider();
            // xxh32("abc") = 0x32D153FF, xxh64("abc") = 0x44BC2CF5AD770999
            Assert.Equal("FF53D132", provider.CreateXxHash32Algorithm().ComputeHashString(Abc));
            Assert.Equal("990977ADF52CBC44", provider.CreateXxHash64Algorithm().ComputeHashString(Abc));
        }

        /// <summary>
        /// The result is two 16-digit xxh64 digests: one of the parts joined plain, then one of the
        /// parts with the salt after each part. With no parts both joins are empty, so the
        /// empty-string digest appears twice.
        /// </summary>
        [Fact]
        public void HashString32_JoinsPlainAndSaltedDigests_SaltAfterEveryPart()
        {
            // xxh64("") = 0xEF46DB3751D8E999
            Assert.Equal("99E9D85137DB46EF99E9D85137DB46EF", HashStringHelper.CalculateHashString32(Array.Empty<string>(), "s"));

            string joined = HashStringHelper.CalculateHashString32(new[] { "a", "b" }, "s");
            // For parts a and b with salt s, the first half must match the digest of "ab".
            Assert.Equal(HashStringHelper.CalculateHashString32(new[] { "ab" }).Substring(0, 16), joined.Substring(0, 16));
            // The second half must match "asbs", not "abs", which shows the salt follows every
            // part.
            Assert.Equal(HashStringHelper.CalculateHashString32(new[] { "asbs" }).Substring(0, 16), joined.Substring(16));
        }

        [Fact]
        public void Sha256_MatchesFrameworkDigest_UpperByDefault()
        {
            string expected = Convert.ToHexString(SHA256.HashData(Abc));
            Assert.Equal(expected, Sha256.ComputeHash("abc"));
            // A null encoding still yields the digest of "abc", and the third argument true
            // switches to lowercase hex. Sha256 defaults to uppercase.
            Assert.Equal(expected.ToLowerInvariant(), Sha256.ComputeHash("abc", null, true));
            Assert.Equal(expected, new HashAlgorithmProvider().CreateSha256HashAlgorithm().ComputeHashString(Abc));
        }

        [Fact]
        public void Md5_KnownVector_LowerByDefault_AsciiFoldsNonAscii()
        {
            // Md5 defaults the other way, to lowercase; passing false gives uppercase.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5.ComputeHash("abc"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Md5.ComputeHash("abc", Encoding.ASCII, false));
            // By default é and è hash alike, so non-ASCII characters fold to one byte as under
            // Encoding.ASCII. With UTF-8 they stay distinct.
            Assert.Equal(Md5.ComputeHash("é"), Md5.ComputeHash("è"));
            Assert.NotEqual(Md5.ComputeHash("é", Encoding.UTF8, true), Md5.ComputeHash("è", Encoding.UTF8, true));
        }

        [Fact]
        public void IsHash_AcceptsOnlyHexOfTheRightLength()
        {
            // IsHash checks length and hex digits only, in either case. Mixed-case 32 digits pass,
            // while 64 digits or a single 'g' fail for Md5.
            Assert.True(Md5.IsHash("900150983CD24FB0d6963f7d28e17f72"));
            Assert.False(Md5.IsHash(Sha256.ComputeHash("abc")));
            Assert.False(Md5.IsHash("g00150983cd24fb0d6963f7d28e17f72"));
            // Sha256 accepts 64 lowercase digits and rejects the 32-digit MD5 string.
            Assert.True(Sha256.IsHash(Sha256.ComputeHash("abc").ToLowerInvariant()));
            Assert.False(Sha256.IsHash(Md5.ComputeHash("abc")));
        }
    }
}
