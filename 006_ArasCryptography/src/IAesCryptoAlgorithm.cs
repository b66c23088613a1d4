/*
 * Internal contract for string encryption and the matching decryption.
 */
namespace Aras.Cryptography {
	internal interface IAesCryptoAlgorithm {
		string Encrypt(string input);
		string Decrypt(string input);
	}
}
