/*
 * Public contract that takes one string value and returns its decryption.
 */
namespace Aras.Cryptography {
	public interface IConfigDecryptor {
		string Decrypt(string value);
	}
}
