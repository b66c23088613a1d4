using Aras.IOM;

namespace Aras.Server.Core
{
	/// <summary>
	/// File exchange helpers of the server.
	/// </summary>
	public interface IFileExchangeUtils
	{
		/// <summary>The Vault item that is the logged-on user's default vault.</summary>
		Item GetUserDefaultVaultUrl();
	}
}
