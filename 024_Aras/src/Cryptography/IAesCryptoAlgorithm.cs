/*
 * Contract for turning strings into encrypted strings and back.
 */
namespace Aras.Cryptography
{
    internal interface IAesCryptoAlgorithm
    {
        string Encrypt(string input);

        string Decrypt(string input);
    }
}
