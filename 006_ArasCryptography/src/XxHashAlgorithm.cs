/*
 * Adapts an IxxHash function to IHashAlgorithm by returning the bytes of the hash value it
 * computes for the input.
 */
using System.Data.HashFunction.xxHash;

namespace Aras.Cryptography {
	internal class XxHashAlgorithm : IHashAlgorithm {
		private readonly IxxHash _hashFunction;

		internal XxHashAlgorithm(IxxHash hashFunction) {
			_hashFunction = hashFunction;
		}

		public byte[] ComputeHash(byte[] dataBytes) {
			return _hashFunction.ComputeHash(dataBytes).Hash;
		}
	}
}
