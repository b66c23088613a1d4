/*
 * Contract for encrypting byte arrays and decrypting them again with one configured algorithm.
 */
namespace Aras.Cryptography
{
    internal interface ICryptoAlgorithm
    {
        byte[] Encrypt(byte[] inputBuffer);

        byte[] Decrypt(byte[] inputBuffer);
    }
}
