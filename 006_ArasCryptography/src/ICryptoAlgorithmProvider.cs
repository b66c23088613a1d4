/*
 * Factory contract that creates RSA instances, new or from parameters, and AES instances, new or
 * keyed.
 */
using System.Security.Cryptography;

namespace Aras.Cryptography {
	public interface ICryptoAlgorithmProvider {
		RSA CreateAsymmetricAlgorithm();

		RSA CreateAsymmetricAlgorithm(RSAParameters parameters);

		Aes CreateSymmetricAlgorithm(byte[] key, byte[] iv);

		Aes CreateSymmetricAlgorithm();
	}
}
