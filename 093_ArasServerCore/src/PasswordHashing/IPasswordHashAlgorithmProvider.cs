namespace Aras.Server.Core
{
	/// <summary>
	/// Tells which algorithm the server hashes user passwords with.
	/// </summary>
	public interface IPasswordHashAlgorithmProvider
	{
		PasswordHashAlgorithm GetPasswordHashAlgorithm();
	}

	/// <summary>
	/// The name of a password hash algorithm, such as "MD5" or "SHA256".
	/// </summary>
	public sealed class PasswordHashAlgorithm
	{
		public PasswordHashAlgorithm(string hashAlgorithmName)
		{
			HashAlgorithmName = hashAlgorithmName;
		}

		public string HashAlgorithmName { get; }
	}
}
