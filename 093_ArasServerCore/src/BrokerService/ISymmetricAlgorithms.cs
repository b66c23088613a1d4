namespace Aras.Common.Cryptography
{
	/// <summary>
	/// The server's symmetric ciphers; the download token broker takes it in and calls none of its members yet.
	/// </summary>
	public interface ISymmetricAlgorithms
	{
	}
}
