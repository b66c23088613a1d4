/*
 * Runs a builder through its two setup steps, Create then Build, and leaves fetching the result
 * with GetAlgorithm to the caller.
 */
namespace Aras.Cryptography
{
    using System;

    internal class CryptoAlgorithmDirector : ICryptoAlgorithmDirector
	{
		public void Construct(ICryptoAlgorithmBuilder cryptoAlgorithmBuilder)
		{
			if (cryptoAlgorithmBuilder == default)
			{
				throw new ArgumentNullException(nameof(cryptoAlgorithmBuilder));
			}

			cryptoAlgorithmBuilder.Create();
			cryptoAlgorithmBuilder.Build();
		}
	}
}
