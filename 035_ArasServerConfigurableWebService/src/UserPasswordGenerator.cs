/*
 * Generates a random password shaped like a hex hash digest: 32 characters from the lowercase hex
 * set when the configured password hash algorithm is MD5, and 64 otherwise.
 */
using Aras.ConfigurableWebServices;
using Aras.Server.Core;

namespace Aras.Server.ConfigurableWebServices
{
	internal class UserPasswordGenerator : IUserPasswordGenerator
	{
		private const string HashCharSet = "abcdef0123456789";
		private const int PasswordMd5Length = 32;
		private const int PasswordSha256Length = 64;

		private readonly IPasswordHashAlgorithmProvider _passwordHashAlgorithmProvider;

		public UserPasswordGenerator(IPasswordHashAlgorithmProvider passwordHashAlgorithmProvider)
		{
			_passwordHashAlgorithmProvider = passwordHashAlgorithmProvider;
		}

		public string Generate()
		{
			return RandomString.Generate(
				_passwordHashAlgorithmProvider.GetPasswordHashAlgorithm().HashAlgorithmName == "MD5"
					? PasswordMd5Length
					: PasswordSha256Length,
				HashCharSet);
		}
	}
}
