/*
 * Hands out IHashAlgorithm instances. SHA-256 and CityHash128 are static ComputeHash functions
 * wrapped in the private DelegatingHashAlgorithm adapter, while both xxHash variants come from
 * their builders. Every call returns a new instance.
 */
using System;

namespace Aras.Cryptography {
	public class HashAlgorithmProvider : IHashAlgorithmProvider {
		public IHashAlgorithm CreateSha256HashAlgorithm() {
			return new DelegatingHashAlgorithm(Hashes.Sha256.ComputeHash);
		}

		public IHashAlgorithm CreateXxHash32Algorithm() {
			return new XxHash32AlgorithmBuilder().Build();
		}

		public IHashAlgorithm CreateXxHash64Algorithm() {
			return new XxHash64AlgorithmBuilder().Build();
		}

		public IHashAlgorithm CreateCityHash128Algorithm() {
			return new DelegatingHashAlgorithm(CityHash.CityHash128.ComputeHash);
		}

		/// <summary>
		/// Keeps only the delegate, so ComputeHash returns exactly what the wrapped function
		/// returns.
		/// </summary>
		private class DelegatingHashAlgorithm : IHashAlgorithm {
			private readonly Func<byte[], byte[]> _computeHash;

			internal DelegatingHashAlgorithm(Func<byte[], byte[]> computeHash) {
				_computeHash = computeHash;
			}

			public byte[] ComputeHash(byte[] dataBytes) {
				return _computeHash(dataBytes);
			}
		}
	}
}
