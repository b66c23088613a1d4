/*
 * Builds an AES algorithm from a Base64 key and IV supplied by the caller instead of random ones.
 */
namespace Aras.Cryptography
{
    using System;

    internal class ExternalKeySymmetricCryptoAlgorithmBuilder : SymmetricCryptoAlgorithmBuilder
	{
		private readonly string _key;
		private readonly string _iv;

		internal ExternalKeySymmetricCryptoAlgorithmBuilder(string key, string iv)
		{
			_key = key ?? throw new ArgumentNullException(nameof(key));
			_iv = iv ?? throw new ArgumentNullException(nameof(iv));
		}

		protected override void GenerateKeyAndVector()
		{
			// Invalid Base64 is only detected here, during Build, not in the constructor.
			SymmetricAlgorithm.Key = Convert.FromBase64String(_key);
			SymmetricAlgorithm.IV = Convert.FromBase64String(_iv);
		}
	}
}
