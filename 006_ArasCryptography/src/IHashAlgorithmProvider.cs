/*
 * Factory contract supplying SHA-256, 32-bit and 64-bit xxHash, and CityHash128 algorithms.
 */
namespace Aras.Cryptography {
	public interface IHashAlgorithmProvider {
		IHashAlgorithm CreateSha256HashAlgorithm();

		IHashAlgorithm CreateXxHash32Algorithm();

		IHashAlgorithm CreateXxHash64Algorithm();

		IHashAlgorithm CreateCityHash128Algorithm();
	}
}
