/*
 * Builder contract, called in order: Create, then Build, then GetAlgorithm; builders are
 * disposable.
 */
namespace Aras.Cryptography
{
    using System;

    internal interface ICryptoAlgorithmBuilder : IDisposable
    {
        void Create();

        void Build();

        ICryptoAlgorithm GetAlgorithm();
    }
}
