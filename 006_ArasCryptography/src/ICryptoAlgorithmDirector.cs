/*
 * Contract for driving a builder through its construction steps in order.
 */
namespace Aras.Cryptography
{
    internal interface ICryptoAlgorithmDirector
    {
        void Construct(ICryptoAlgorithmBuilder cryptoAlgorithmBuilder);
    }
}
