/*
 * Configures the library's xxHash factory for 32-bit output and wraps the resulting function as an
 * IHashAlgorithm.
 */
using System.Data.HashFunction.xxHash;

namespace Aras.Cryptography {
	internal class XxHash32AlgorithmBuilder : IHashAlgorithmBuilder {
		public IHashAlgorithm Build() {
			var config = new xxHashConfig {
				HashSizeInBits = 32
			};
			return new XxHashAlgorithm(xxHashFactory.Instance.Create(config));
		}
	}
}
