/*
 * Internal contract deriving a key of the requested length from salt, key material and info.
 */
using System.Security.Cryptography;

namespace Aras.Cryptography {
	internal interface IHashKeyDerivationFunction {
		byte[] DeriveKey(byte[] salt, byte[] inputKeyMaterial, byte[] info, int outputLength);
	}
}
