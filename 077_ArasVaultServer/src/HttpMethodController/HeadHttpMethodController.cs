/*
 * Handles HEAD requests by reusing the GET download path unchanged; only HttpMethod differs, which
 * changes the text of unsupported-operation errors.
 */
using System.Threading.Tasks;

namespace Aras.Vault.Server.HttpMethodController
{
	internal class HeadHttpMethodController : GetHttpMethodController
	{
		public HeadHttpMethodController(VaultServer vault, IVaultFactory vaultFactory)
			: base(vault, vaultFactory)
		{
			HttpMethod = "HEAD";
		}

		public override async Task GetFile()
		{
			await base.GetFile();
		}
	}
}
