/*
 * Configures the library's xxHash factory for 64-bit output and wraps the resulting function as an
 * IHashAlgorithm.
 */
using System.Data.HashFunction.xxHash;

namespace Aras.Cryptography {
	internal class XxHash64AlgorithmBuilder : IHashAlgorithmBuilder {
		public IHashAlgorithm Build() {
			var config = new xxHashConfig {
				HashSizeInBits = 64
			};
			return new XxHashAlgorithm(xxHashFactory.Instance.Create(config));
		}
	}
}
