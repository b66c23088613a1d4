/*
 * Contract for objects that construct a ready-to-use IHashAlgorithm.
 */
namespace Aras.Cryptography {
	public interface IHashAlgorithmBuilder {
		IHashAlgorithm Build();
	}
}
