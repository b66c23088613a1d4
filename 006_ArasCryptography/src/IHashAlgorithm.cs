/*
 * Minimal contract mapping a byte array to its hash bytes.
 */
namespace Aras.Cryptography {
	public interface IHashAlgorithm {
		byte[] ComputeHash(byte[] dataBytes);
	}
}
