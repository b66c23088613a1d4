/*
 * Contract for deriving a key of given length from salt, material and info.
 */
namespace Aras.Cryptography
{
    internal interface IHashKeyDerivationFunction
    {
        byte[] DeriveKey(byte[] salt, byte[] inputKeyMaterial, byte[] info, int outputLength);
    }
}
