/*
 * Computes SHA-256 over data that may arrive in several calls. Update compresses every complete
 * 64-byte block and keeps the leftover bytes in the context. Final pads those bytes with the total
 * bit length and returns the digest. All state lives in HasherContext, so a hash can be continued
 * by constructing the algorithm again with a saved context.
 */
using System.Buffers.Binary;
using System.Numerics;

namespace Aras.Cryptography
{
    /// <summary>
    /// The running state of a <see cref="SimpleHashAlgorithm"/>; it is kept between the chunks of
    /// an upload (in memory or serialized to Redis), so a file is hashed without reading it again.
    /// </summary>
    internal class HasherContext
    {
        /// <summary>
        /// Eight words that Compress updates in place; after Final they hold the digest words.
        /// </summary>
        public uint[] State { get; set; }
        /// <summary>
        /// Input bytes not yet compressed; after Update there are always fewer than 64.
        /// </summary>
        public byte[] Pending { get; set; }
        /// <summary>
        /// Total bytes passed to Update, used for the length field that Final appends.
        /// </summary>
        public long TotalLength { get; set; }
    }

    /// <summary>
    /// SHA-256 computed chunk by chunk from a <see cref="HasherContext"/> that can be stored
    /// between requests.
    /// </summary>
    internal class SimpleHashAlgorithm
    {
        /// <summary>
        /// The 64 round constants; round i of Compress adds K[i].
        /// </summary>
        private static readonly uint[] K =
        {
            0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
            0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
            0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
            0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
            0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
            0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
            0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
            0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
        };

        public SimpleHashAlgorithm(HasherContext context)
        {
            // A null context starts a new hash from the standard initial state with nothing
            // pending.
            Context = context ?? new HasherContext
            {
                State = new uint[] { 0x6a09e667, 0xbb67ae85, 0x3c6ef372, 0xa54ff53a, 0x510e527f, 0x9b05688c, 0x1f83d9ab, 0x5be0cd19 },
                Pending = Array.Empty<byte>()
            };
        }

        public HasherContext Context { get; }

        public void Update(byte[] data, int offset, long length)
        {
            // Pending bytes come first so that block boundaries continue from the previous call.
            var input = Context.Pending.Concat(data.Skip(offset).Take((int)length)).ToArray();
            // For example, 10 pending bytes plus 100 new bytes make 110: one block is compressed
            // and 46 bytes remain pending.
            var blocks = input.Length / 64;
            for (var i = 0; i < blocks; i++)
            {
                Compress(input.AsSpan(i * 64, 64));
            }

            Context.Pending = input[(blocks * 64)..];
            // TotalLength grows by the requested length, which is the count that ends up in the
            // padding.
            Context.TotalLength += length;
        }

        /// <summary>Pads the pending bytes and returns the 32-byte digest.</summary>
        public byte[] Final()
        {
            // The SHA-256 length field counts bits, so 3 bytes give 24.
            var bitLength = Context.TotalLength * 8;
            // The padding makes pending plus tail a multiple of 64. With 46 pending, padLength is
            // 10 and the tail is 18, giving one block. With 60 pending, padLength is 60 and the
            // tail is 68, giving two blocks.
            var padLength = (Context.Pending.Length % 64 < 56 ? 56 : 120) - Context.Pending.Length % 64;
            var tail = new byte[padLength + 8];
            // The marker bit follows the data directly; the rest of the padding stays zero.
            tail[0] = 0x80;
            // The last 8 bytes hold the bit length in big-endian order.
            BinaryPrimitives.WriteInt64BigEndian(tail.AsSpan(padLength), bitLength);
            var input = Context.Pending.Concat(tail).ToArray();
            // Final runs Compress on Context.State, so afterwards the context holds the finished
            // hash and cannot be resumed.
            for (var i = 0; i < input.Length; i += 64)
            {
                Compress(input.AsSpan(i, 64));
            }

            // The digest is the eight state words written big-endian, which makes 32 bytes.
            var digest = new byte[32];
            for (var i = 0; i < 8; i++)
            {
                BinaryPrimitives.WriteUInt32BigEndian(digest.AsSpan(i * 4), Context.State[i]);
            }

            return digest;
        }

        private void Compress(ReadOnlySpan<byte> block)
        {
            // The message schedule: 16 words read from the block, expanded to 64.
            var w = new uint[64];
            for (var i = 0; i < 16; i++)
            {
                w[i] = BinaryPrimitives.ReadUInt32BigEndian(block.Slice(i * 4));
            }

            // Each later word mixes four earlier ones; uint addition wraps modulo 2^32 in the
            // default unchecked context.
            for (var i = 16; i < 64; i++)
            {
                var s0 = BitOperations.RotateRight(w[i - 15], 7) ^ BitOperations.RotateRight(w[i - 15], 18) ^ (w[i - 15] >> 3);
                var s1 = BitOperations.RotateRight(w[i - 2], 17) ^ BitOperations.RotateRight(w[i - 2], 19) ^ (w[i - 2] >> 10);
                w[i] = w[i - 16] + s0 + w[i - 7] + s1;
            }

            // h refers to the same array as Context.State, so the additions at the end update the
            // context directly.
            var h = Context.State;
            uint a = h[0], b = h[1], c = h[2], d = h[3], e = h[4], f = h[5], g = h[6], hh = h[7];
            // Each of the 64 rounds combines one schedule word and one constant with the working
            // variables, then shifts those variables along by one.
            for (var i = 0; i < 64; i++)
            {
                var t1 = hh + (BitOperations.RotateRight(e, 6) ^ BitOperations.RotateRight(e, 11) ^ BitOperations.RotateRight(e, 25)) + ((e & f) ^ (~e & g)) + K[i] + w[i];
                var t2 = (BitOperations.RotateRight(a, 2) ^ BitOperations.RotateRight(a, 13) ^ BitOperations.RotateRight(a, 22)) + ((a & b) ^ (a & c) ^ (b & c));
                hh = g; g = f; f = e; e = d + t1; d = c; c = b; b = a; a = t1 + t2;
            }

            // Adding the round results to the previous state chains this block onto every earlier
            // one.
            h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e; h[5] += f; h[6] += g; h[7] += hh;
        }
    }
}
