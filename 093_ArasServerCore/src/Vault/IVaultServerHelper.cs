namespace Aras.Server.Core.Abstractions.Internal
{
	/// <summary>
	/// Checks what a vault server sends along with its requests.
	/// </summary>
	public interface IVaultServerHelper
	{
		/// <summary>Refuses a missing or forged vault token; a valid one is kept for the rest of the request.</summary>
		void EnsureAndSaveVaultToken(string token);
	}
}
